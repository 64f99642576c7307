// Stand-in for FTDI's FTD2XX_NET managed wrapper, with only the members 019 (SVP.Core) calls.
// Behind it sits SvpBoard, a stand-in for the SVP FPGA board: the bytes written to the chip are
// the board's command packets, and the replies are read back from its register and memory space.
// The board is attached while the environment variable SVP_DBGI_CAPTURE_FILE is set.
using System;
using System.Collections.Generic;

namespace FTD2XX_NET
{
    public class FTDI
    {
        public enum FT_STATUS
        {
            FT_OK,
            FT_INVALID_HANDLE,
            FT_DEVICE_NOT_FOUND,
            FT_DEVICE_NOT_OPENED,
            FT_IO_ERROR,
            FT_INVALID_PARAMETER
        }

        public enum FT_FLOW_CONTROL : ushort
        {
            FT_FLOW_NONE = 0x0000,
            FT_FLOW_RTS_CTS = 0x0100
        }

        public enum FT_PURGE : uint
        {
            FT_PURGE_RX = 1,
            FT_PURGE_TX = 2
        }

        public class FT_DEVICE_INFO_NODE
        {
            public string Description;
        }

        private readonly Queue<byte> m_RxQueue = new Queue<byte>();
        private bool m_IsOpen;

        public FT_STATUS GetNumberOfDevices(ref uint devCount)
        {
            devCount = SvpBoard.IsAttached ? 1u : 0u;
            return FT_STATUS.FT_OK;
        }

        public FT_STATUS GetDeviceList(FT_DEVICE_INFO_NODE[] devicelist)
        {
            if (!SvpBoard.IsAttached)
            {
                return FT_STATUS.FT_DEVICE_NOT_FOUND;
            }

            if (devicelist == null || devicelist.Length < 1)
            {
                return FT_STATUS.FT_INVALID_PARAMETER;
            }

            devicelist[0] = new FT_DEVICE_INFO_NODE { Description = SvpBoard.Description };
            return FT_STATUS.FT_OK;
        }

        public FT_STATUS OpenByDescription(string description)
        {
            if (!SvpBoard.IsAttached || description != SvpBoard.Description)
            {
                return FT_STATUS.FT_DEVICE_NOT_FOUND;
            }

            m_IsOpen = true;
            m_RxQueue.Clear();
            return FT_STATUS.FT_OK;
        }

        public FT_STATUS Close()
        {
            m_IsOpen = false;
            m_RxQueue.Clear();
            return FT_STATUS.FT_OK;
        }

        public FT_STATUS SetTimeouts(uint readTimeout, uint writeTimeout) => OpenStatus();

        public FT_STATUS SetFlowControl(FT_FLOW_CONTROL flowControl, byte xon, byte xoff) => OpenStatus();

        public FT_STATUS SetLatency(byte latency) => OpenStatus();

        public FT_STATUS Purge(FT_PURGE purgeMask)
        {
            if ((purgeMask & FT_PURGE.FT_PURGE_RX) != 0)
            {
                m_RxQueue.Clear();
            }

            return OpenStatus();
        }

        /// <summary>
        /// The board takes each write as one command packet and queues the reply of a read command.
        /// </summary>
        public FT_STATUS Write(byte[] dataBuffer, int numBytesToWrite, ref uint numBytesWritten)
        {
            numBytesWritten = 0;
            if (!m_IsOpen)
            {
                return FT_STATUS.FT_DEVICE_NOT_OPENED;
            }

            var reply = SvpBoard.Execute(dataBuffer, numBytesToWrite);
            if (reply == null)
            {
                return FT_STATUS.FT_IO_ERROR;
            }

            foreach (var value in reply)
            {
                m_RxQueue.Enqueue(value);
            }

            numBytesWritten = (uint)numBytesToWrite;
            return FT_STATUS.FT_OK;
        }

        public FT_STATUS Read(byte[] dataBuffer, uint numBytesToRead, ref uint numBytesRead)
        {
            numBytesRead = 0;
            if (!m_IsOpen)
            {
                return FT_STATUS.FT_DEVICE_NOT_OPENED;
            }

            while (numBytesRead < numBytesToRead && numBytesRead < dataBuffer.Length && m_RxQueue.Count > 0)
            {
                dataBuffer[numBytesRead++] = m_RxQueue.Dequeue();
            }

            return FT_STATUS.FT_OK;
        }

        public FT_STATUS GetRxBytesAvailable(ref uint rxQueue)
        {
            rxQueue = (uint)m_RxQueue.Count;
            return OpenStatus();
        }

        /// <summary>
        /// Every write is taken by the board at once, so nothing ever waits to be sent.
        /// </summary>
        public FT_STATUS GetTxBytesWaiting(ref uint txQueue)
        {
            txQueue = 0;
            return OpenStatus();
        }

        private FT_STATUS OpenStatus() => m_IsOpen ? FT_STATUS.FT_OK : FT_STATUS.FT_DEVICE_NOT_OPENED;
    }
}

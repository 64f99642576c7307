using System;
using Mvc.Core.API.Core.Container;
using Mvc.Core.API.Model;
using Mvc.Core.API.Model.Attributes;
using FTD2XX_NET;
using SVP.Core.API.Contracts;

namespace SVP.Core
{
    /// <summary>
    /// Summary description for SVPBonsai.
    /// </summary>
    [ModelItem("SVPBonsaiModel")]
    public class SVPBonsai : ISVPMode
    {
        /// <summary>
        /// FTDI device object
        /// </summary>
        private FTDI m_Dev;

        /// <summary>
        /// The object containing this object
        /// </summary>
        private IMvcItemContainer m_MvcContainer;

        /// <summary>
        /// An instance of the SVP Model
        /// </summary>
        private ISVPModel m_Model;

        #region FTDI HW Interface constants
        /// <summary>
        /// Each header is written as a 32-bit word, but only its upper three bytes go on the wire
        /// because the header copy starts at byte offset 1; read headers have a zero top byte and
        /// write headers have 0x01.
        /// </summary>
        private const uint RD_HEADER_AUTO_INC  = 0x00BAAB00;
        private const uint WR_HEADER_AUTO_INC = 0x01BAAB00;
        private const uint RD_HEADER_NO_INC = 0x00BBAB00;
        private const uint WR_HEADER_NO_INC = 0x01BBAB00;

        /// <summary>
        /// These DBGI registers are one byte wide and are reached through ReadReg and WriteReg;
        /// DBGI_BUFFER_ADDRESS is read repeatedly without a changing address to drain the capture.
        /// </summary>
        private const uint DBGI_FIFO_STATUS_REG      = 0x200;
        private const uint DBGI_FIFO_CTRL_REG        = 0x201;
        private const uint DBGI_FIFO_DATA_CNT0_REG   = 0x202;
        private const uint DBGI_BUFFER_ADDRESS       = 0x02600000;

        private const uint BONSAI_CTRL_REG = 0x1670;

        /// <summary>
        /// 11 bytes is the three-word command (12 bytes) with its first byte dropped: 3 header
        /// bytes, 4 address bytes and 4 size bytes.
        /// </summary>
        private const int HEADER_SIZE = 11;
        private const int FTDI_RXFIFO_SIZE = 65280;
        private const int FTDI_TXFIFO_SIZE = 16384;
        /// <summary>
        /// 16372 plus the 11-byte header gives 16383, so every write packet fits within the
        /// 16384-byte transmit buffer.
        /// </summary>
        private const int MAX_WRITE_SIZE = 16372;
        private const int DBGI_BLOCK_SIZE = 1024;

        #endregion

        /// <summary>
        /// Binds the specified MVC item container.
        /// </summary>
        /// <param name="mvcItemContainer">The MVC item container.</param>
        public void OnBind(IMvcItemContainer mvcItemContainer)
        {
            m_MvcContainer = mvcItemContainer;
            // The model lookup is skipped when the container is null, and ReadDBGI then needs
            // m_Model for progress reporting.
            m_Model = m_MvcContainer?.GetModelItem<ISVPModel>(SVP.Core.API.Defs.SVPModelNamesDefs.SVPModel);
        }

        #region FTDI Hardware Interface

        private void CheckFtdiStatus(FTDI.FT_STATUS status)
        {
            if (status != FTDI.FT_STATUS.FT_OK)
            {
                throw new Exception(status.ToString());
            }
        }

        public bool OpenDevice()
        {
            try
            {
                // The FTDI object is reused across open and close cycles, and a new one is created
                // only after CloseDevice has cleared it.
                m_Dev = m_Dev ?? new FTDI();

                int nDevice = 0;
                uint devCount = 0;

                const string deviceDesc = "SVP FTDI A";

                // First, let's make sure the device exists and is accessible by it's unique description
                CheckFtdiStatus(m_Dev.GetNumberOfDevices(ref devCount));
                if (devCount == 0)
                {
                    throw new Exception("No FTDI devices found");
                }

                FTDI.FT_DEVICE_INFO_NODE[] devInfoList = new FTDI.FT_DEVICE_INFO_NODE[(int)devCount];


                // Get list of devices
                CheckFtdiStatus(m_Dev.GetDeviceList(devInfoList));

                // Check for expected device
                foreach (FTDI.FT_DEVICE_INFO_NODE devInfo in devInfoList)
                {
                    // The board is found by its exact description string, so exactly one matching
                    // device must be connected; zero or several matches fail the open.
                    if (string.Equals(deviceDesc, devInfo.Description))
                    {
                        // FTDI devices have unique Description strings to allow the applcation
                        // to find the correct device (given that devices can enumerate in any order.
                        ++nDevice;
                    }
                }

                // Verify only one expected device was found
                if (nDevice > 1)
                {
                    throw new Exception("More than one FTDI device with the given desctiption is connected to this machine");
                }
                if (nDevice == 0)
                {
                    throw new Exception("No FTDI device connected to this machine has the given descriptor");
                }

                // Open desired communication channel
                CheckFtdiStatus(m_Dev.OpenByDescription(deviceDesc));

                // Configure the handle for general purpose I/O use
                // note: These values are probably not ideal
                CheckFtdiStatus(m_Dev.SetTimeouts(20000, 40000));
                // Purging both FIFOs after setup discards stale bytes, so the first reply read
                // belongs to the first command sent.
                CheckFtdiStatus(m_Dev.SetFlowControl(FTDI.FT_FLOW_CONTROL.FT_FLOW_RTS_CTS, 0, 0));
                CheckFtdiStatus(m_Dev.Purge(FTDI.FT_PURGE.FT_PURGE_RX));
                CheckFtdiStatus(m_Dev.Purge(FTDI.FT_PURGE.FT_PURGE_TX));
                CheckFtdiStatus(m_Dev.SetLatency(1));

                // Any failure while opening is swallowed, and callers only get false with no
                // reason.
                return true;
            }
            catch
            {
            }

            return false;
        }

        // Close the FTDI Device
        public void CloseDevice()
        {
            try
            {
                m_Dev?.Close();
                m_Dev = null;
            }
            catch
            {
            }
        }

        private byte ReadReg(uint addr)
        {
            byte[] dest_buffer = new byte[1];
            ReadFromHW(dest_buffer, addr, 1, RD_HEADER_AUTO_INC);
            return dest_buffer[0];
        }

        private void ReadBuffer(Array dest_buffer, uint addr, uint size, bool inc)
        {
            uint auto_inc;
            if (inc)
            {
                auto_inc = RD_HEADER_AUTO_INC;
            }
            else
            {
                auto_inc = RD_HEADER_NO_INC;
            }

            // The buffer is checked as if it held 4-byte words; with a byte array, a size up to
            // four times its length passes this check.
            if ((dest_buffer.Length * 4) < size)
                throw new ApplicationException("Array size is less than size of data to read");

            ReadFromHW(dest_buffer, addr, size, auto_inc);
        }

        private void ReadFromHW(Array dest_buffer, uint addr, uint size, uint auto_inc)
        {
            uint bytesRead = 0;
            uint bytesWritten = 0;

            // Assume data comes back in 32-bit chunks
            int length = HEADER_SIZE;

            // Setup command header and write it to hardware
            uint[] command = { auto_inc, addr, size };
            byte[] Cmd = new byte[HEADER_SIZE];

            // The copy starts at byte 1 of the command words, so the header's low byte, which is
            // always 0x00, is skipped on little-endian hosts.
            Buffer.BlockCopy(command, 1, Cmd, 0, HEADER_SIZE);
            CheckFtdiStatus(m_Dev.Write(Cmd, length, ref bytesWritten));

            // Now read back data from the HW and store it in a user-allocated buffer
            uint bytesInRxBuffer = 0;
            int n_dataBytesRead = 0;
            byte[] readBuf = new byte[FTDI_RXFIFO_SIZE];
            // This loop ends once size bytes have arrived. When nothing is waiting, the read
            // blocks up to the device read timeout, and a read that returns nothing raises an error.
            while (n_dataBytesRead < size)
            {
                CheckFtdiStatus(m_Dev.GetRxBytesAvailable(ref bytesInRxBuffer));
                if (bytesInRxBuffer == 0)
                    bytesInRxBuffer = Math.Min(size - (uint)n_dataBytesRead, (uint)readBuf.Length);
                CheckFtdiStatus(m_Dev.Read(readBuf, bytesInRxBuffer, ref bytesRead));
                if (bytesRead == 0) throw new ApplicationException("timeout reading from FTDI in PSHardware::ReadFromHW");

                // The bytes read are appended at the running offset; a reply longer than size
                // would overrun dest_buffer.
                Buffer.BlockCopy(readBuf, 0, dest_buffer, n_dataBytesRead, (int)bytesRead);
                n_dataBytesRead += (int)bytesRead;
            }
        }

        private void WriteReg(uint addr, byte data)
        {
            byte[] dataBytes = { data };

            WriteToHW(addr, dataBytes, 0, 1, WR_HEADER_AUTO_INC);
        }

        private void WriteBuffer(uint addr, Array buffer, int offset, uint size, bool inc)
        {
            uint auto_inc;
            if (inc)
            {
                auto_inc = WR_HEADER_AUTO_INC;
            }
            else
            {
                auto_inc = WR_HEADER_NO_INC;
            }

            WriteToHW(addr, buffer, offset, size, auto_inc);
        }

        private void WriteToHW(uint addr, Array buffer, int offset, uint size, uint auto_inc)
        {
            int nDataBytesWritten = 0;
            uint bytesWritten = 0;
            int bytesInPacket = 0;
            uint bytesAvailable = 0;

            uint userAddr = addr;

            // When writing data, you must write in multiples of 32 bits (4 bytes) since FPGA is addressed such that an address points to a 32 bit word
            // Therefore, if data being written is not an even multiple of 4 bytes you are writing to the upper bytes of the 
            // destination address.  For example, say you want to write data: DEADBEEF to address 14006 four bytes of 
            // data are written to LW bridge: DEADBEEF to address 0x5000C
            // Although, yet unverified, it is likely that the full 32 bit address word will be written and possibly 
            // zero fill the unspecified upper bytes.  This would result in a loss of 14006-14008

            uint bytesInTxBuffer = 0;
            byte[] writeBuf = new byte[FTDI_TXFIFO_SIZE];
            // A packet is only sent once the transmit queue has drained, so no two packets sit in
            // the FTDI buffer at the same time.
            while (nDataBytesWritten != size)
            {
                CheckFtdiStatus(m_Dev.GetTxBytesWaiting(ref bytesInTxBuffer));
                if (bytesInTxBuffer == 0)
                {

                    // Data is split into packets of at most MAX_WRITE_SIZE bytes; for example,
                    // 20000 bytes go out as 16372 and then 3628.
                    if ((size - nDataBytesWritten) >= MAX_WRITE_SIZE)
                    {
                        bytesAvailable = (MAX_WRITE_SIZE);
                    }
                    else
                    {
                        bytesAvailable = (uint)(size - nDataBytesWritten);
                    }

                    if (auto_inc == WR_HEADER_AUTO_INC)
                    {
                        // With auto-increment, each packet's address moves forward by the bytes
                        // already sent; in no-increment mode, every packet targets the same
                        // address.
                        userAddr = addr + (uint)(nDataBytesWritten);
                    }

                    bytesInPacket = HEADER_SIZE + (int)bytesAvailable;

                    // Form the message to write by combining the header with the actual data
                    uint[] cmd = { auto_inc, userAddr, bytesAvailable };

                    Buffer.BlockCopy(cmd, 1, writeBuf, 0, HEADER_SIZE);
                    Buffer.BlockCopy(buffer, offset + nDataBytesWritten, writeBuf, HEADER_SIZE, (int) bytesAvailable);

                    // Write the message to the SVP, blocks until all data is taken out of the buffer
                    CheckFtdiStatus(m_Dev.Write(writeBuf, bytesInPacket, ref bytesWritten));
                    if (bytesInPacket != bytesWritten) throw new ApplicationException("error writing to FTDI in PSHardware::WriteToHW");

                    // Update the number of bytesWritten (remove the overhead due to the header)
                    nDataBytesWritten += (int)(bytesWritten - HEADER_SIZE);
                }
            }
        }

        // These functions provide a more FTDI-HW implementation-independent interface to reading/ writing from / to the SVP

        public void ConfigureDBGI()
        {
            // Writing 0x81 and then 0x80 toggles the control register; this order re-arms the
            // capture.
            WriteReg(BONSAI_CTRL_REG, 0x81);       // disable DBGI
            WriteReg(BONSAI_CTRL_REG, 0x80);       // enable DBGI
        }

        /// <summary>
        /// Writes the memory.
        /// </summary>
        /// <param name="address">The address.</param>
        /// <param name="size">The size.</param>
        /// <param name="dataBytes">The data bytes.</param>
        /// <returns></returns>
        public bool WriteMemory(uint address, uint size, byte[] dataBytes)
        {
            try
            {
                // A size of 1 takes the single-register path, and any other size, including 0,
                // goes through the buffered write.
                if (size == 1)
                {
                    WriteReg(address, dataBytes[0]);
                }
                else
                {
                    WriteBuffer(address, dataBytes, 0, size, true);
                }
                return true;
            }
            catch (Exception e)
            {
                return false;
            }
        }

        /// <summary>
        /// Reads the memory.
        /// </summary>
        /// <param name="address">The address.</param>
        /// <param name="size">The size.</param>
        /// <param name="dataBytes">The data bytes.</param>
        /// <returns></returns>
        public bool ReadMemory(uint address, uint size, byte[] dataBytes)
        {
            try
            {
                if (size == 1)
                {
                    dataBytes[0] = ReadReg(address); ;
                }
                else
                    ReadBuffer(dataBytes, address, size, true);

                return true;
            }
            catch (Exception e)
            {
                return false;
            }
        }

        private bool ReadDrain(uint size, byte[] dataBytes)
        {
            try
            {
                ReadBuffer(dataBytes, DBGI_BUFFER_ADDRESS, size, false);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
        public void ReadDBGI(out byte[] dbgi_buffer)
        {
            // check the DBGI FIFO status to see if a dump is available...
            if ((ReadReg(DBGI_FIFO_STATUS_REG) & 0x01) == 0)
            {
                dbgi_buffer = null;
                return;
            }
            else
            {
                // Enable DBGI FIFO access...
                WriteReg(DBGI_FIFO_CTRL_REG, 1);

                byte[] dbgi_count = new byte[1 * sizeof(Int32)];

                byte[] reversedCount = new byte[3];
                // If this read fails, the count stays zero, so a zero-length buffer is returned.
                if (ReadMemory(DBGI_FIFO_DATA_CNT0_REG, sizeof(Int32), dbgi_count))
                {
                    for (int i = 0; i < 3; i++)
                    {
                        reversedCount[i] = dbgi_count[i];
                    }
                }

                // get the DBGI length...
                uint size = ((uint)reversedCount[2] << 16) | ((uint)reversedCount[1] << 8) | (uint)reversedCount[0];

                // Progress starts with a count of words, but each update adds DBGI_BLOCK_SIZE,
                // which is a byte count.
                m_Model.StartProgress(size);

                byte[] buffer = new byte[size * sizeof(UInt32)];

                // read the buffer in LW bridge read size increments
                byte[] buf = new byte[DBGI_BLOCK_SIZE];
                int i_loop = 0;
                // Full 1 KiB blocks are read while more than one block remains, and the last
                // block, up to 1024 bytes, is left for the tail read below; 4096 bytes gives three
                // loop reads and a 1024-byte tail.
                for (i_loop = 0; ( i_loop + DBGI_BLOCK_SIZE) < (size * sizeof(UInt32)); i_loop += DBGI_BLOCK_SIZE)
                {
                    if (!ReadDrain(DBGI_BLOCK_SIZE, buf))
                    {
                        m_Model.StopProgress();
                        dbgi_buffer = null;
                        return;
                    }
                    for (int j = 0; j < DBGI_BLOCK_SIZE; j++)
                    {
                        buffer[i_loop + j] = buf[j];
                    }

                    m_Model.UpdateProgress(DBGI_BLOCK_SIZE);
                }

                // read any remaining data at the end of the dump...
                int remaining = (int)(size * sizeof(UInt32)) - i_loop;
                // The tail is read even when remaining is 0.
                if (!ReadDrain((uint)remaining, buf))
                {
                    m_Model.StopProgress();
                    dbgi_buffer = null;
                    return;
                }
                for (int j = 0; j < (remaining); j++)
                {
                    buffer[i_loop + j] = buf[j];
                }

                dbgi_buffer = buffer;
                m_Model.StopProgress();
            }
        }


        #endregion

    }
}

using System;
using Etw.Core.Api.WiFi.Data.FwData.General;
using Etw.Core.Api.WiFi.Data.FwData.General.Attributes;

namespace Etw.Core.Api.WiFi.Data.FwData.VersionFour.DeviceMemory
{
    /*
      	<event version="4" value="10" channel="Diagnostic" level="win:LogAlways"   template="Dump Shared Memory Cfg Info" symbol="DumpSharedMemVersionFourConfigurationInfo"/>
	      <template tid="Dump Shared Memory Cfg Info>
    	    <data name="Core"					    inType="win:UInt32"/>
        	<data name="Source"					    inType="win:UInt32"/>
        	<data name="EventReason"  		        inType="win:UInt32"     outType="fw:FW_DIAG_REASON"/>
        	<data name="UniqueId"	 			    inType="win:UInt32"/>
        	<data name="Parts"					    inType="win:UInt16"/>
        	<data name="Part"					    inType="win:UInt16"     outType="fw:HEXINT16"/>
    		<data name="SharedMemAdd"				inType="win:UInt32"     outType="xs:hexBinary"/>
    		<data name="SharedMemSize"				inType="win:UInt32"     outType="xs:hexBinary"/>
    		<data name="SampleBufferAdd"			inType="win:UInt32"     outType="xs:hexBinary"/>
    		<data name="SampleBufferSize"			inType="win:UInt32"     outType="xs:hexBinary"/>
    		<data name="PageBuffAddr"				inType="win:UInt32"     outType="xs:hexBinary"/>
    		<data name="PageBuffSize"				inType="win:UInt32"     outType="xs:hexBinary"/>
    		<data name="InternalFifoAddr"			inType="win:UInt32"     outType="xs:hexBinary"/>
    		<data name="TxFifoBaseAddr"				inType="win:UInt32"     outType="xs:hexBinary"/>
    		<data name="RxFifoBaseAddr"				inType="win:UInt32"     outType="xs:hexBinary"/>
    		<data name="NumberOfTxFifos"			inType="win:UInt32"     outType="fw:INT"/>
    		<data name="NumberOfRxFifos"			inType="win:UInt32"     outType="fw:INT"/>
    		<data name="NumberOfInternalTxFifos"    inType="win:UInt32"     outType="fw:INT"/>
    		<data name="TxFifosAddr[]"			    inType="win:UInt32"     outType="xs:hexBinary" length="NumberOfTxFifos"/>
	    </template>
    */

    [EventType(10, 4)]
    public class DumpSharedMemVersionFourConfigurationInfo: GenericInfo
    {
        /// <summary>
        /// Reads twelve 4-byte fields in order from offset 20, then the variable-length address
        /// arrays.
        /// </summary>
        internal DumpSharedMemVersionFourConfigurationInfo(byte[] arr)
            : base(arr)
        {
            SharedMemAdd = BitConverter.ToInt32(arr, LastIndex);
            LastIndex += sizeof(int);
            SharedMemSize = BitConverter.ToInt32(arr, LastIndex);
            LastIndex += sizeof(int);
            SampleBufferAdd = BitConverter.ToInt32(arr, LastIndex);
            LastIndex += sizeof(int);
            SampleBufferSize = BitConverter.ToInt32(arr, LastIndex);
            LastIndex += sizeof(int);
            PageBuffAddr = BitConverter.ToInt32(arr, LastIndex);
            LastIndex += sizeof(int);
            PageBuffSize = BitConverter.ToInt32(arr, LastIndex);
            LastIndex += sizeof(int);
            InternalFifoAddr = BitConverter.ToInt32(arr, LastIndex);
            LastIndex += sizeof(int);
            TxFifoBaseAddr = BitConverter.ToInt32(arr, LastIndex);
            LastIndex += sizeof(int);
            RxFifoBaseAddr = BitConverter.ToInt32(arr, LastIndex);
            LastIndex += sizeof(int);
            NumberOfTxFifos = BitConverter.ToInt32(arr, LastIndex);
            LastIndex += sizeof(int);
            NumberOfRxFifos = BitConverter.ToInt32(arr, LastIndex);
            LastIndex += sizeof(int);
            NumberOfInternalTxFifos = BitConverter.ToInt32(arr, LastIndex);
            LastIndex += sizeof(int);

            // The Tx FIFO addresses always come first; the arrays that follow depend on the
            // payload length.
            SetArray(arr, TxFifosAddrArray = new int[NumberOfTxFifos]);
            // A 132-byte payload is taken to carry both internal Tx and Rx FIFO address arrays, in
            // that order. Any other length carries only the Rx array, and the internal Tx array is
            // left as zeros of the declared size.
            if ( arr.Length == 132 )
            {
                SetArray(arr, InternalTxFifoAddrArray = new int[NumberOfInternalTxFifos]);
                SetArray(arr, RxFifoAddrArray = new int[NumberOfRxFifos]);
            }
            else
            {
                SetArray(arr, RxFifoAddrArray = new int[NumberOfRxFifos]);
                InternalTxFifoAddrArray = new int[NumberOfInternalTxFifos];
            }
        }

        /// <summary>
        /// Fills destArr from LastIndex onward and moves LastIndex past what it read, so calls must
        /// follow the payload order.
        /// </summary>
        private void SetArray(byte[] sourceArr, int[] destArr)
        {
            for (var i = 0; i < destArr.Length; i++)
            {
                destArr[i] = BitConverter.ToInt32(sourceArr, LastIndex);
                LastIndex += sizeof(int);
            }
        }

        public int SharedMemAdd { get; }

        internal int SharedMemSize { get; }

        internal int SampleBufferAdd { get; }

        internal int SampleBufferSize { get; }

        internal int PageBuffAddr { get; }

        internal int PageBuffSize { get; }

        public int InternalFifoAddr { get; }

        public int TxFifoBaseAddr { get; }

        public int RxFifoBaseAddr { get; }

        public int NumberOfTxFifos { get; }

        public int NumberOfRxFifos { get; }

        public int NumberOfInternalTxFifos { get; }

        public int[] TxFifosAddrArray { get; } 

        public int[] InternalTxFifoAddrArray { get; }

        public int[] RxFifoAddrArray { get; }
    }
}

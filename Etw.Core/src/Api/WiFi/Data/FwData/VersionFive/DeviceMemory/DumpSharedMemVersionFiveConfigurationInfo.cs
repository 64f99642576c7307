using System;
using Etw.Core.Api.WiFi.Data.FwData.General;
using Etw.Core.Api.WiFi.Data.FwData.General.Attributes;

namespace Etw.Core.Api.WiFi.Data.FwData.VersionFive.DeviceMemory
{
    /*
    DUMP_SHARED_MEM_CFG
      	<event version="5" value="10" channel="Diagnostic" level="win:LogAlways"   template="Dump Shared Memory Cfg Info" symbol="DumpSharedMemVersionFiveConfigurationInfo"/>

      	<template tid="Dump Shared Memory Cfg Info">
    	    <data name="Core"						    inType="win:UInt32" outType="xs:hexBinary"/>
    	    <data name="Source"						    inType="win:UInt32" outType="xs:hexBinary"/>
    	    <data name="EventReason"  				    inType="win:UInt32" outType="fw:FW_DIAG_REASON"/>
    	    <data name="UniqueId"	 				    inType="win:UInt32" outType="xs:hexBinary"/>
    	    <data name="Parts"						    inType="win:UInt16" outType="xs:hexBinary"/>
    	    <data name="Part"						    inType="win:UInt16" outType="fw:HEXINT16"/>
    		<data name="SharedMemAdd"					inType="win:UInt32" outType="xs:hexBinary"/>
    		<data name="SharedMemSize"					inType="win:UInt32" outType="xs:hexBinary"/>
    		<data name="SampleBufferAdd"				inType="win:UInt32" outType="xs:hexBinary"/>
    		<data name="SampleBufferSize"				inType="win:UInt32" outType="xs:hexBinary"/>
    		<data name="RxFiFo2Address"			        inType="win:UInt32" outType="xs:hexBinary"/>
    		<data name="RxFiFo2Size"			        inType="win:UInt32" outType="xs:hexBinary"/>
    		<data name="PageBuffAddr"					inType="win:UInt32" outType="xs:hexBinary"/>
    		<data name="PageBuffSize"					inType="win:UInt32" outType="xs:hexBinary"/>
    		<data name="NumberOfLMACs"					inType="win:UInt32" outType="fw:INT"/>
    		<data name="TxFiFoAddress"					inType="win:UInt32" outType="xs:hexBinary" count="NumberOfLMACs"/>
    		<data name="TxFiFoSize"					    inType="win:UInt32" outType="fw:INT" count="NumberOfLMACs"/>
    		<data name="RxFiFo1Address"				    inType="win:UInt32" outType="xs:hexBinary" count="NumberOfLMACs"/>
    		<data name="RxFiFo1Size"					inType="win:UInt32" outType="fw:INT" count="NumberOfLMACs"/>
    		<data name="NumOfTxFifo"					inType="win:UInt32" outType="fw:INT" count="NumberOfLMACs"/>
    		<data name="TxFifosAddress"				    inType="win:UInt32" outType="xs:hexBinary" count="NumberOfLMACs" length="NumOfTxFifo"/>
        </template>
      <data outType="fw:MACRO" name="SIZE_OF_MEMORY_REGION"
                value="0xC0000000" >
          <map value="0xC0000000" map="FW_DIAG_EVENT_MEMORY_UMAC"/>
          <map value="0x80000000" map="FW_DIAG_EVENT_MEMORY_LMAC2"/>
          <map value="0x40000000" map="FW_DIAG_EVENT_MEMORY_LMAC1"/>
     */

    [EventType(10, 5)]
    public class DumpSharedMemVersionFiveConfigurationInfo: GenericInfo
    {
        /// <summary>
        /// Address fields are masked to drop their zone bits; size fields are kept as read.
        /// </summary>
        internal DumpSharedMemVersionFiveConfigurationInfo(byte[] arr)
            : base(arr)
        {
            SharedMemAdd = BitConverter.ToInt32(arr, LastIndex) & LmacSharedMemConfig.SharedMemMask;
            LastIndex += sizeof(int);
            SharedMemSize = BitConverter.ToInt32(arr, LastIndex);
            LastIndex += sizeof(int);
            SampleBufferAdd = BitConverter.ToInt32(arr, LastIndex) & LmacSharedMemConfig.SharedMemMask;
            LastIndex += sizeof(int);
            SampleBufferSize = BitConverter.ToInt32(arr, LastIndex);
            LastIndex += sizeof(int);
            RxFiFo2Address = BitConverter.ToInt32(arr, LastIndex) & LmacSharedMemConfig.SharedMemMask;
            LastIndex += sizeof(int);
            RxFiFo2Size = BitConverter.ToInt32(arr, LastIndex);
            LastIndex += sizeof(int);
            PageBuffAddr = BitConverter.ToInt32(arr, LastIndex) & LmacSharedMemConfig.SharedMemMask;
            LastIndex += sizeof(int);
            PageBuffSize = BitConverter.ToInt32(arr, LastIndex);
            LastIndex += sizeof(int);
            var numberOfLmac = BitConverter.ToInt32(arr, LastIndex);
            LastIndex += sizeof(int);

            // One config per LMAC. A negative count throws when the array is allocated.
            LmacSharedMem = new LmacSharedMemConfig[numberOfLmac];
            // Each LMAC carries its own Tx FIFO count field in its data.
            for ( var i = 0; i < numberOfLmac; i++ )
            {
                // LastIndex is passed by ref so each LMAC continues where the previous one ended.
                LmacSharedMem[i] = new LmacSharedMemConfig(arr, ref LastIndex);
            }
        }

        public int SharedMemAdd { get; }

        public int SharedMemSize { get; }

        internal int SampleBufferAdd { get; }

        internal int SampleBufferSize { get; }

        public int RxFiFo2Address { get; }
        
        public int RxFiFo2Size { get; }       
        
        internal int PageBuffAddr { get; }

        internal int PageBuffSize { get; }

        public LmacSharedMemConfig[] LmacSharedMem { get; }

        public int RxFiFo2ControlAddress { get; protected set; }

        public int RxFiFo2ControlSize { get; protected set; }
    }

    /// <summary>
    /// Decodes one LMAC's FIFO layout and counts the bytes it consumed in Size. Size does not
    /// include the count field, since that read skips IncrementFields.
    /// </summary>
    public class LmacSharedMemConfig
    {
        //The shared memory address should be masked to prevent the zone information.
        internal const int SharedMemMask = 0x3FFFFFFF;
        
        internal LmacSharedMemConfig(byte[] arr, ref int lastIndex, int? numOfTxFiFo = null)
        {
            TxFiFoAddress = (BitConverter.ToInt32(arr, lastIndex) & SharedMemMask);
            IncrementFields(ref lastIndex);
            // TxFiFoSize field.
            IncrementFields(ref lastIndex);
            RxFiFo1Address = (BitConverter.ToInt32(arr, lastIndex) & SharedMemMask);
            IncrementFields(ref lastIndex);
            RxFiFo1Size = BitConverter.ToInt32(arr, lastIndex);
            IncrementFields(ref lastIndex);
            // When numOfTxFiFo is given, no count is read and the Tx address array follows
            // directly.
            if ( !numOfTxFiFo.HasValue )
            {
                NumOfTxFifo = BitConverter.ToInt32(arr, lastIndex);
                lastIndex += sizeof (int);
            }
            else
            {
                NumOfTxFifo = numOfTxFiFo.Value;
            }
            SetArray(arr, TxFifosAddrArray = new int[NumOfTxFifo], ref lastIndex);
        }

        public int TxFiFoAddress { get; }

        public int[] TxFifosAddrArray { get; } 

        public int RxFiFo1Address { get; }

        public int RxFiFo1Size { get; }

        public int NumOfTxFifo { get; }

        internal int Size { get; set; }

        private  void SetArray(byte[] sourceArr, int[] destArr, ref int lastIndex)
        {
            for (var i = 0; i < destArr.Length; i++)
            {
                destArr[i] = BitConverter.ToInt32(sourceArr, lastIndex);
                IncrementFields(ref lastIndex);
            }
        }

        private void IncrementFields(ref int lastIndex)
        {
            Size += sizeof(int);
            lastIndex += sizeof(int);
        }
    }
}

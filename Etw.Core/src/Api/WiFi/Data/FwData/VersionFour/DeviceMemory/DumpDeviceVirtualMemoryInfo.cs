using System;
using System.Collections.Generic;
using Etw.Core.Api.WiFi.Data.FwData.General;
using Etw.Core.Api.WiFi.Data.FwData.General.Attributes;

namespace Etw.Core.Api.WiFi.Data.FwData.VersionFour.DeviceMemory
{
    /*
    DUMP_DEVICE_VIRTUAL_MEMORY
      	<event version="4" value="-2" channel="Diagnostic" level="win:LogAlways"   template="Dump Device Virtual Mem Info" symbol="DumpDeviceVirtualMemoryInfo"/>
      	<template tid="Dump Device Virtual Mem Info">
    	    <data name="Core"			        inType="win:UInt32"/>
    	    <data name="Source"			        inType="win:UInt32"/>
    	    <data name="EventReason"  	        inType="win:UInt32"     outType="fw:FW_DIAG_REASON"/>
    	    <data name="UniqueId"	 	        inType="win:UInt32"/>
    	    <data name="Parts"			        inType="win:UInt16"/>
    	    <data name="Part"			        inType="win:UInt16"     outType="fw:HEXINT16"/>
            <data name="numChunks"		        inType="win:UInt32"/>
    		<data name="virtualAddress1"		inType="win:UInt32"     outType="fw:HEXINT32"/>
    		<data name="phyAddrLowPart1"        inType="win:UInt32"     outType="fw:HEXINT32"/>
    		<data name="phyAddrHighPart1"       inType="win:UInt32"     outType="fw:HEXINT32"/>
    		<data name="length1"		        inType="win:UInt32"     outType="fw:HEXINT32"/>
    		<data name="isCached1"		        inType="win:Boolean"/>
    		<data name="virtualAddress2"		inType="win:UInt32"     outType="fw:HEXINT32"/>
    		<data name="phyAddrLowPart2"	    inType="win:UInt32"     outType="fw:HEXINT32"/>
    		<data name="phyAddrHighPart2"   	inType="win:UInt32"     outType="fw:HEXINT32"/>
    		<data name="length2"		        inType="win:UInt32"     outType="fw:HEXINT32"/>
    		<data name="isCached2"		        inType="win:Boolean"/>
    		<data name="virtualAddress3"	    inType="win:UInt32"     outType="fw:HEXINT32"/>
    		<data name="phyAddrLowPart3"	    inType="win:UInt32"     outType="fw:HEXINT32"/>
    		<data name="phyAddrHighPart3"	    inType="win:UInt32"     outType="fw:HEXINT32"/>
    		<data name="length3"		        inType="win:UInt32"     outType="fw:HEXINT32"/>
    		<data name="isCached3"		        inType="win:Boolean"/>
    		<data name="virtualAddress4"		inType="win:UInt32"     outType="fw:HEXINT32"/>
    		<data name="phyAddrLowPart4"   	    inType="win:UInt32"     outType="fw:HEXINT32"/>
    		<data name="phyAddrHighPart4"	    inType="win:UInt32"     outType="fw:HEXINT32"/>
    		<data name="length4"		        inType="win:UInt32"     outType="fw:HEXINT32"/>
    		<data name="isCached4"		        inType="win:Boolean"/>
    		<data name="virtualAddress5"        inType="win:UInt32"     outType="fw:HEXINT32"/>
    		<data name="phyAddrLowPart5"        inType="win:UInt32"     outType="fw:HEXINT32"/>
    		<data name="phyAddrHighPart5"       inType="win:UInt32"     outType="fw:HEXINT32"/>
    		<data name="length5"		        inType="win:UInt32"     outType="fw:HEXINT32"/>
    		<data name="isCached5"		        inType="win:Boolean"/>
    	</template>
    */
    [EventType(-2, 4)]
    public class DumpDeviceVirtualMemoryInfo : GenericInfo
    {
        /// <summary>
        /// The chunk count sits at offset 20 and each chunk takes 20 bytes from offset 24. With
        /// NumChunks = 2, chunk 1 is read at offset 24 and chunk 2 at offset 44.
        /// </summary>
        internal DumpDeviceVirtualMemoryInfo(byte[] arr)
            : base(arr)
        {
            NumChunks = BitConverter.ToInt32(arr, 20);
            // A negative count makes this array allocation throw. A count larger than the payload
            // holds makes a read in the loop throw.
            var chunks = new DeviceVirtualMemoryChunk[NumChunks];
            // The loop runs from 1, so the offset math and the array index both subtract one.
            for (var i = 1; i <= NumChunks; i++)
            {
                // The stride is 5 * 4 = 20 bytes: four ints plus a bool given a full 4-byte slot.
                // The payload lists the bool as one byte, so this stride only holds if the bool
                // really takes 4 bytes.
                var offset = 24 + (i - 1) * 5 * 4;
                chunks[i-1] = new DeviceVirtualMemoryChunk
                {
                    VirtualAddress = BitConverter.ToInt32(arr,   offset),
                    PhyAddrLowPart = BitConverter.ToInt32(arr,   offset + 4),
                    PhyAddrHighPart = BitConverter.ToInt32(arr,  offset + 8),
                    Length = BitConverter.ToInt32(arr,           offset + 12),
                    IsCached = BitConverter.ToBoolean(arr,       offset + 16)
                };
            }

            Chunks = chunks;
        }

        internal int NumChunks { get; }

        internal IEnumerable<DeviceVirtualMemoryChunk> Chunks { get; }
    }

    /// <summary>
    /// Holds one virtual-to-physical mapping. The physical address is split into low and high
    /// 32-bit halves.
    /// </summary>
    internal class DeviceVirtualMemoryChunk
    {
        public int VirtualAddress { get; internal set; }

        public int PhyAddrLowPart { get; internal set; }

        public int PhyAddrHighPart { get; internal set; }

        public int Length { get; internal set; }

        public bool IsCached { get; internal set; } 
    }
}

using Etw.Core.Api.WiFi.Data.FwData.General;
using Etw.Core.Api.WiFi.Data.FwData.General.Attributes;
using System;
using System.Linq;

namespace Etw.Core.Api.WiFi.Data.FwData.VersionFour.DeviceMemory
{
    /*
    DUMP_DEVICE_MEMORY
      	<event version="4" value="6" channel="Diagnostic" level="win:LogAlways"   template="Dump Device Memory Info"
      	       keywords="File100DEF" task="DumpDeviceMemory Task" symbol="DumpDeviceMemoryInfo"/>
      	<template tid="Dump Device Memory Info">
    	    <data name="Core"			    inType="win:UInt32"/>
    	    <data name="Source"			    inType="win:UInt32"/>
    	    <data name="EventReason"  	    inType="win:UInt32"     outType="fw:FW_DIAG_REASON"/>
    	    <data name="UniqueId"	 	    inType="win:UInt32"/>
    	    <data name="Parts"			    inType="win:UInt16"/>
    	    <data name="Part"			    inType="win:UInt16"     outType="fw:HEXINT16"/>
            <data name="MemoryType"		    inType="win:UInt32"     outType="fw:FW_HEXINT32"/>
    	    <data name="MemoryAddress"		inType="win:UInt32"     outType="fw:HEXINT32"/>
    	    <data name="MemorySize"		    inType="win:UInt32"     outType="fw:HEXINT32"/>
    	    <data name="DataBytes"		    inType="win:Binary"     outType="fw:BYTEARRAY"/>
        </template>
    */

    [EventType(6, 4)]
    public class DumpDeviceMemoryInfo : GenericInfo
    {
        /// <summary>
        /// The header ends at offset 20, and MemoryType is read from offset 20, following
        /// the payload layout this file's own notes list.
        /// </summary>
        internal DumpDeviceMemoryInfo(byte[] arr)
            :base(arr)
        {
            var memoryType = BitConverter.ToInt32(arr, 20);
            var memoryAddress = BitConverter.ToInt32(arr, 24);
            var memorySize =  BitConverter.ToInt32(arr, 28);
            Header = new DeviceMemoryHeader(memoryType, memoryAddress, memorySize);
            // DataBytes holds everything after offset 32, however large MemorySize says the data
            // is.
            DataBytes = arr.Skip(32).ToArray();
        }

        public DeviceMemoryHeader Header { get; }

        public byte[] DataBytes { get; }
    }
}

using Etw.Core.Api.WiFi.Data.FwData.General;
using Etw.Core.Api.WiFi.Data.FwData.General.Attributes;
using System;
using System.Linq;

namespace Etw.Core.Api.WiFi.Data.FwData.VersionFive.Dbg
{
    /*
    DUMP_DBG
      	<event version="5" value="1" channel="Diagnostic" level="win:LogAlways"   template="Version 5 Dump DBG Info" symbol="DumpDbgInfoVersionFive"/>
      	<template tid="Version 5 Dump DBG Info">
    	    <data name="Core"			    inType="win:UInt32"/>
    	    <data name="Source"			    inType="win:UInt32"/>
    	    <data name="EventReason"  	    inType="win:UInt32"     outType="fw:FW_DIAG_REASON"/>
    	    <data name="UniqueId"	 	    inType="win:UInt32"/>
    	    <data name="Parts"			    inType="win:UInt16"/>
    	    <data name="Part"			    inType="win:UInt16"     outType="fw:HEXINT16"/>
            <data name="DbgWritePtr"			        inType="win:UInt32"     outType="fw:HEXINT32"/>
            <data name="DbgBasePtr"			            inType="win:UInt32"     outType="fw:HEXINT32"/>
            <data name="DbgWrapsCount"			        inType="win:UInt32"     outType="fw:HEXINT32"/>
            <data name="PrevDbgWrapsCount"			    inType="win:UInt32"     outType="fw:HEXINT32"/>
            <data name="PrevDbgWritePtr"			    inType="win:UInt32"     outType="fw:HEXINT32"/>
            <data name="BufferSize"			            inType="win:UInt32"     outType="fw:HEXINT32"/>
            <data name="Buffer"			                inType="win:Binary"     outType="xs:hexBinary"/>
        </template>
    */

    [EventType(1, 5)]
    public class DumpDbgInfoVersionFive : GenericInfo
    {
        /// <summary>
        /// Reads six ints from offset 20; the raw buffer starts at offset 44.
        /// </summary>
        internal DumpDbgInfoVersionFive(byte[] arr)
            :base(arr)
        {
            var dbgWritePtr = BitConverter.ToInt32(arr, LastIndex);
            LastIndex += sizeof(int);
            var dbgBasePtr =  BitConverter.ToInt32(arr, LastIndex);
            LastIndex += sizeof(int);
            var dbgWrapsCount =  BitConverter.ToInt32(arr, LastIndex);
            LastIndex += sizeof(int);
            var prevDbgWrapsCount = BitConverter.ToInt32(arr, LastIndex);
            LastIndex += sizeof(int);
            var prevDbgWritePtr = BitConverter.ToInt32(arr, LastIndex);
            LastIndex += sizeof(int);
            var buffSize = BitConverter.ToInt32(arr, LastIndex);
            LastIndex += sizeof(int);
            // Buffer keeps every trailing byte; buffSize is only recorded in the header.
            Buffer = arr.Skip(LastIndex).ToArray();
            HeaderData = new DbgmHeaderDataVersionFive(dbgWritePtr, dbgBasePtr, dbgWrapsCount, prevDbgWrapsCount, prevDbgWritePtr, buffSize);
        }

        public DbgmHeaderDataVersionFive HeaderData { get; }

        public byte[] Buffer { get; }
    }
}

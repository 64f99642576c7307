using System;
using System.Collections.Generic;
using System.Linq;
using Etw.Core.Api.WiFi.Data.FwData.General;
using Etw.Core.Api.WiFi.Data.FwData.General.Attributes;
using Evdaren.Data.Dbg;

namespace Etw.Core.Api.WiFi.Data.FwData.VersionFour.Dbg
{
    /*
    DUMP_DBG
      	<event version="4" value="1" channel="Diagnostic" level="win:LogAlways"   template="Dump DBG Info" symbol="DumpDbgInfo"/>
      	<template tid="Dump DBG Info">
    	    <data name="Core"			    inType="win:UInt32"/>
    	    <data name="Source"			    inType="win:UInt32"/>
    	    <data name="EventReason"  	    inType="win:UInt32"     outType="fw:FW_DIAG_REASON"/>
    	    <data name="UniqueId"	 	    inType="win:UInt32"/>
    	    <data name="Parts"			    inType="win:UInt16"/>
    	    <data name="Part"			    inType="win:UInt16"     outType="fw:HEXINT16"/>
            <data name="dbgWritePointer" 	inType="win:UInt32"     outType="fw:HEXINT32"/>
            <data name="dbgBasePointer"  	inType="win:UInt32"     outType="fw:HEXINT32"/>
            <data name="dbgWrapsCount" 	    inType="win:UInt32"     outType="fw:HEXINT32"/>
            <data name="bufferSize" 	    inType="win:UInt32"     outType="fw:HEXINT32"/>
            <data name="buffer"   	        inType="win:Binary"     outType="fw:DBGBUFFER"/>
        </template>
    */
    [EventType(1, 4)]
    public class DumpDbgInfo: GenericInfo, IDumpDbgInfo
    {
        internal DumpDbgInfo(byte[] arr)
            :this(arr, 0)
        {
        }

        /// <summary>
        /// offSet skips extra bytes between the common header and the debug fields. The version 4
        /// dump passes 0 here.
        /// </summary>
        internal DumpDbgInfo(byte[] arr, int offSet)
            :base(arr)
        {
            LastIndex += offSet;
            var writePtr = BitConverter.ToInt32(arr, LastIndex);
            LastIndex += sizeof(int);
            var basePtr = BitConverter.ToInt32(arr, LastIndex);
            LastIndex += sizeof(int);
            var wraps = BitConverter.ToInt32(arr, LastIndex);
            LastIndex += sizeof(int);
            var buffSize = BitConverter.ToInt32(arr, LastIndex);
            LastIndex += sizeof(int);
            // Buffer is everything after the four header ints; bufferSize is kept in the header
            // and not used to cut it.
            Buffer = arr.Skip(LastIndex).ToArray();
            HeaderData = new DbgmHeaderData(writePtr, basePtr, wraps, buffSize, writePtr, 0, 1);
        }

        /// <summary>
        /// Builds an event from parts, not from a payload. The empty array leaves all header fields
        /// zero except EventReason, which is set below.
        /// </summary>
        public DumpDbgInfo(DbgmHeaderData header, IEnumerable<byte> buffer, int eventReason)
            : base(Enumerable.Empty<byte>().ToArray())
        {
            HeaderData = header;
            Buffer = buffer.ToArray();
            EventReason = eventReason;
        }

        public DbgmHeaderData HeaderData { get; }

        public byte[] Buffer { get; }

        /// <summary>
        /// A reason code of 6051 marks a continuing debug buffer.
        /// </summary>
        public bool IsContinues => EventReason == 6051;
    }
}

using System;
using Etw.Core.Api.WiFi.Data.FwData.General;
using Etw.Core.Api.WiFi.Data.FwData.General.Attributes;

namespace Etw.Core.Api.WiFi.Data.FwData.VersionFive.ErrorLogLmacTable
{
    /*
    DUMP_ERROR_LOG_LMAC
      	<event version="5" value="4" channel="Diagnostic" level="win:LogAlways"   template="Dump Version Five Lmac Table Info" symbol="DumpErrorLogLmacVersionFiveTableInfo"/>
      	<template tid="Dump Version Five Lmac Table Info">
    	    <data name="Core"			    inType="win:UInt32"/>
    	    <data name="Source"			    inType="win:UInt32"/>
    	    <data name="EventReason"  	    inType="win:UInt32"     outType="fw:FW_DIAG_REASON"/>
    	    <data name="UniqueId"	 	    inType="win:UInt32"/>
    	    <data name="Parts"			    inType="win:UInt16"/>
    	    <data name="Part"			    inType="win:UInt16"     outType="fw:HEXINT16"/>
    		<data name="LogValid"		    inType="win:UInt32"     outType="xs:int"/>
    		<data name="rtStatus"			inType="win:UInt32"     outType="xs:int"/>
    		<data name="iLink1"			    inType="win:UInt32"     outType="xs:int"/>
    		<data name="iLink2"			    inType="win:UInt32"     outType="xs:int"/>
    		<data name="bLink1"			    inType="win:UInt32"     outType="xs:int"/>
    		<data name="ids[0]"			    inType="win:UInt32"     outType="xs:int"/>
    		<data name="ids[1]"			    inType="win:UInt32"     outType="xs:int"/>
    		<data name="ids[2]"			    inType="win:UInt32"     outType="xs:int"/>
    		<data name="lastCMD"			inType="win:UInt32"     outType="xs:int"/>
        </template>
    */

    [EventType(4, 5)]
    public class DumpErrorLogLmacVersionFiveTableInfo: GenericInfo
    {
        /// <summary>
        /// Reads nine ints from offset 20 in payload order, so the payload needs at least 56 bytes.
        /// </summary>
        internal DumpErrorLogLmacVersionFiveTableInfo(byte[] arr)
            :base(arr)
        {
            LogValid =  BitConverter.ToInt32(arr, LastIndex);
            LastIndex += sizeof(int);
            RtStatus = BitConverter.ToInt32(arr, LastIndex);
            LastIndex += sizeof (int);
            ILink1 = BitConverter.ToInt32(arr, LastIndex);
            LastIndex += sizeof(int);
            ILink2 = BitConverter.ToInt32(arr, LastIndex);
            LastIndex += sizeof(int);
            // This is the payload's bLink1 field, stored under the name BLink2.
            BLink2 = BitConverter.ToInt32(arr, LastIndex);
            LastIndex += sizeof(int);
            // Data1 to Data3 hold the payload's ids[0] to ids[2].
            Data1 = BitConverter.ToInt32(arr, LastIndex);
            LastIndex += sizeof(int);
            Data2 = BitConverter.ToInt32(arr, LastIndex);
            LastIndex += sizeof(int);
            Data3 = BitConverter.ToInt32(arr, LastIndex);
            LastIndex += sizeof(int);
            // The last field does not move LastIndex, so a subclass cannot read past it without
            // first adding 4.
            LastCommand = BitConverter.ToInt32(arr, LastIndex);
        }

        internal int LogValid { get; }

        internal int RtStatus { get; }

        internal int ILink1 { get; }

        internal int ILink2 { get; }

        internal int BLink2 { get; }

        internal int Data1 { get; }

        internal int Data2 { get; }

        internal int Data3 { get; }

        internal int LastCommand { get; }
    }
}

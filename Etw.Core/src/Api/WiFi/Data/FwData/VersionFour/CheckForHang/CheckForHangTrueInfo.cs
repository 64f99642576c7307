using System;
using Etw.Core.Api.WiFi.Data.FwData.General;
using Etw.Core.Api.WiFi.Data.FwData.General.Attributes;

namespace Etw.Core.Api.WiFi.Data.FwData.VersionFour.CheckForHang
{
    /*
    CHECK_FOR_HANG_TRUE
      	<event version="4" value="104" channel="Diagnostic" level="win:LogAlways"   template="Hang Info"/>
      	<template tid="Hang Info">
    	    <data name="Core"					inType="win:UInt32"/>
    	    <data name="Source"					inType="win:UInt32"/>
    	    <data name="EventReason"  		    inType="win:UInt32"   outType="fw:FW_DIAG_REASON"/>
    	    <data name="UniqueId"	 			inType="win:UInt32"/>
    	    <data name="Parts"					inType="win:UInt16"/>
    	    <data name="Part"					inType="win:UInt16"   outType="fw:HEXINT16"/>
    		<data name="LastTail"	    		inType="win:UInt32"/>
    		<data name="PErrorLog"	    		inType="win:UInt32"/>
        </template>
    */
    [TriggerEventType(104, 4)]
    public class CheckForHangTrueInfo: GenericInfo
    {
        /// <summary>
        /// Reads two unsigned fields at offsets 20 and 24. The payload must be at least 28 bytes,
        /// or ToUInt32 throws.
        /// </summary>
        internal CheckForHangTrueInfo(byte[] arr)
            : base(arr)
        {
            // Read unsigned so that values with the high bit set stay positive.
            LastTail = BitConverter.ToUInt32(arr, LastIndex);
            LastIndex += sizeof(int);
            PErrorLog = BitConverter.ToUInt32(arr, LastIndex);
            LastIndex += sizeof(int);
        }

        internal UInt32 LastTail { get; }

        internal UInt32 PErrorLog { get; }
    }
}

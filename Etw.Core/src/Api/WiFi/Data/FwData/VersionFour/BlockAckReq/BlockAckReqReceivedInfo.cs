using Etw.Core.Api.WiFi.Data.FwData.General;
using Etw.Core.Api.WiFi.Data.FwData.General.Attributes;
using System;

namespace Etw.Core.Api.WiFi.Data.FwData.VersionFour.BlockAckReq
{
    /*
    BLOCK_ACK_REQ_RECEIVED
      	<event version="4" value="103" channel="Trigger" level="win:LogAlways" template="Block Ack Req Received" symbol="BlockAckReqReceivedInfo"/>
      	<template tid="Block Ack Req Received">
    	    <data name="Core"					inType="win:UInt32"/>
    	    <data name="Source"					inType="win:UInt32"/>
    	    <data name="EventReason"  		    inType="win:UInt32"   outType="fw:FW_DIAG_REASON"/>
    	    <data name="UniqueId"	 			inType="win:UInt32"/>
    	    <data name="Parts"					inType="win:UInt16"/>
    	    <data name="Part"					inType="win:UInt16"   outType="fw:HEXINT16"/>
    		<data name="NewWindowStart"	   		inType="win:UInt32"/>
    		<data name="TID"					inType="win:UInt32"/>
        </template>
    */
    [TriggerEventType(103, 4)]
    public class BlockAckReqReceivedInfo: GenericInfo
    {
        /// <summary>
        /// Reads two unsigned values at offsets 20 and 24; a shorter payload makes ToUInt32 throw.
        /// </summary>
        internal BlockAckReqReceivedInfo(byte[] arr)
            : base(arr)
        {
            NewWindowStart = BitConverter.ToUInt32(arr, LastIndex);
            LastIndex += sizeof(int);
            Tid = BitConverter.ToUInt32(arr, LastIndex);
            LastIndex += sizeof(int);
        }

        internal UInt32 NewWindowStart { get; }

        internal UInt32 Tid { get; }
    }
}

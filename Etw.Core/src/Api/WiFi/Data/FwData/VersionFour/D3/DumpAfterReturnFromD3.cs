using Etw.Core.Api.WiFi.Data.FwData.General;
using Etw.Core.Api.WiFi.Data.FwData.General.Attributes;

namespace Etw.Core.Api.WiFi.Data.FwData.VersionFour.D3
{
    /*
    DUMP_AFTER_RETURN_FROM_D3
     	<event version="4" value="118" channel="Trigger"   level="win:LogAlways"   template="Dump After Return From D3"/>
     	<template tid="Dump After Return From D3">
    	    <data name="Core"			    inType="win:UInt32"/>
    	    <data name="Source"			    inType="win:UInt32"/>
    	    <data name="EventReason"  	    inType="win:UInt32"     outType="fw:FW_DIAG_REASON"/>
    	    <data name="UniqueId"	 	    inType="win:UInt32"/>
    	    <data name="Parts"			    inType="win:UInt16"/>
    	    <data name="Part"			    inType="win:UInt16"     outType="fw:HEXINT16"/>
        </template>
    */
    [TriggerEventType(118, 4)]
    public class DumpAfterReturnFromD3 : GenericInfo
    {
        /// <summary>
        /// Adds no fields, so the type alone carries the meaning.
        /// </summary>
        internal DumpAfterReturnFromD3(byte[] arr)
            : base(arr)
        {
        }
    }
}

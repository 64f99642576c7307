using Etw.Core.Api.WiFi.Data.FwData.General;
using Etw.Core.Api.WiFi.Data.FwData.General.Attributes;

namespace Etw.Core.Api.WiFi.Data.FwData.VersionFour.D3
{
    /*
    DUMP_START_D3
      	<event version="4" value="116" channel="Trigger"   level="win:LogAlways"   template="Dump Start D3"/>
      	<template tid="Dump Start D3">
    	    <data name="Core"			    inType="win:UInt32"/>
    	    <data name="Source"			    inType="win:UInt32"/>
    	    <data name="EventReason"  	    inType="win:UInt32"     outType="fw:FW_DIAG_REASON"/>
    	    <data name="UniqueId"	 	    inType="win:UInt32"/>
    	    <data name="Parts"			    inType="win:UInt16"/>
    	    <data name="Part"			    inType="win:UInt16"     outType="fw:HEXINT16"/>
        </template>
    */
    [TriggerEventType(116, 4)]
    public class DumpStartD3 : GenericInfo
    {
        /// <summary>
        /// Parses only the common header; any bytes past offset 20 are ignored.
        /// </summary>
        internal DumpStartD3(byte[] arr)
            :base(arr)
        {

        }
    }
}

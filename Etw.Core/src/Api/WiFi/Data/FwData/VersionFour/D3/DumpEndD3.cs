using Etw.Core.Api.WiFi.Data.FwData.General;
using Etw.Core.Api.WiFi.Data.FwData.General.Attributes;

namespace Etw.Core.Api.WiFi.Data.FwData.VersionFour.D3
{	
    /*
    DUMP_END_D3
      	<event version="4" value="117" channel="Trigger"   level="win:LogAlways"   template="Dump End D3"/>
      	<template tid="Dump End D3">
    	    <data name="Core"			    inType="win:UInt32"/>
    	    <data name="Source"			    inType="win:UInt32"/>
    	    <data name="EventReason"  	    inType="win:UInt32"     outType="fw:FW_DIAG_REASON"/>
    	    <data name="UniqueId"	 	    inType="win:UInt32"/>
    	    <data name="Parts"			    inType="win:UInt16"/>
    	    <data name="Part"			    inType="win:UInt16"     outType="fw:HEXINT16"/>
        </template>
    */
    [TriggerEventType(117, 4)]
    public class DumpEndD3 : GenericInfo
    {
        /// <summary>
        /// The header fields are parsed by the base class; nothing more follows.
        /// </summary>
        internal DumpEndD3(byte[] arr)
            :base(arr)
        {

        }
    }
}

using Etw.Core.Api.WiFi.Data.FwData.General;
using Etw.Core.Api.WiFi.Data.FwData.General.Attributes;
using System;
using System.Linq;

namespace Etw.Core.Api.WiFi.Data.FwData.VersionFour.Csr
{
    /*
    DUMP_CSR
      	<event version="4" value="2" channel="Diagnostic" level="win:LogAlways"   template="Dump CSR Info" symbol="DumpCsrDbgInfo"/>
      <template tid="Dump CSR Info">
    	    <data name="Core"			    inType="win:UInt32"/>
    	    <data name="Source"			    inType="win:UInt32"/>
    	    <data name="EventReason"  	    inType="win:UInt32"     outType="fw:FW_DIAG_REASON"/>
    	    <data name="UniqueId"	 	    inType="win:UInt32"/>
    	    <data name="Parts"			    inType="win:UInt16"/>
    	    <data name="Part"			    inType="win:UInt16"     outType="fw:HEXINT16"/>
    		<data name="StartAddress"		inType="win:UInt32"     outType="fw:INT"/>
    		<data name="BufferSize"			inType="win:UInt32"     outType="fw:INT"/>
    		<data name="Buffer"				inType="win:Binary"     outType="fw:CSRBUFFER"/>
        </template>
    */

    [EventType(2, 4)]
    public class DumpCsrDbgInfo: GenericInfo
    {
        /// <summary>
        /// Reads the start address at offset 20 and the buffer size at offset 24; the raw register
        /// bytes start at offset 28.
        /// </summary>
        internal DumpCsrDbgInfo(byte[] arr)
            : base(arr)
        {
            StartAddress = BitConverter.ToInt32(arr, LastIndex);
            LastIndex += sizeof(int);
            BufferSize = BitConverter.ToInt32(arr, LastIndex);
            LastIndex += sizeof(int);
            // Takes every remaining byte and does not check it against BufferSize.
            Buffer = arr.Skip(LastIndex).ToArray();
        }

        internal int StartAddress { get; }

        public int BufferSize { get; }

        public byte[] Buffer { get; }
    }
}

using Etw.Core.Api.WiFi.Data.FwData.General.Attributes;

namespace Etw.Core.Api.WiFi.Data.FwData.VersionFive.ErrorLogLmacTable
{
    /*
    DUMP_ERROR_LOG_LMAC2
      	<event version="5" value="15" channel="Diagnostic" level="win:LogAlways"   template="Dump Version Five Lmac Table Info" symbol="DumpErrorLogLmac2VersionFiveTableInfo"/>
    */
    [EventType(15, 5)]
    public class DumpErrorLogLmac2VersionFiveTableInfo : DumpErrorLogLmacVersionFiveTableInfo
    {
        /// <summary>
        /// The LMAC2 error log has the same layout, so parsing is inherited; only the event id
        /// differs.
        /// </summary>
        internal DumpErrorLogLmac2VersionFiveTableInfo(byte[] arr) : base(arr)
        {
        }
    }
}

/*
 * Parses exactly as DumpErrorLogLmacTableInfo and adds no fields of its own; only its EventType
 * tag, 5 with 4, differs.
 */
using Etw.Core.Api.WiFi.Data.FwData.General;
using Etw.Core.Api.WiFi.Data.FwData.General.Attributes;
using Etw.Core.Api.WiFi.Data.FwData.VersionFour.ErrorLogLmacTable;
using Logger.Core;

namespace Etw.Core.Api.WiFi.Data.FwData.VersionFour.ErrorLogUmacTable
{
    [EventType(5, 4)]
    public class DumpErrorLogUmacTableInfo : DumpErrorLogLmacTableInfo
    {
        public DumpErrorLogUmacTableInfo(byte[] arr) : base(arr)
        {
        }
    }
}

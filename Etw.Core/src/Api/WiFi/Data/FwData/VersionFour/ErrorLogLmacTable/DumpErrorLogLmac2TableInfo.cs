/*
 * Parses exactly as DumpErrorLogLmacTableInfo, adding no fields; only its EventType tag differs,
 * 15 with 4 instead of 4 with 4.
 */
using Etw.Core.Api.WiFi.Data.FwData.General.Attributes;

namespace Etw.Core.Api.WiFi.Data.FwData.VersionFour.ErrorLogLmacTable
{
    [EventType(15, 4)]
    public class DumpErrorLogLmac2TableInfo : DumpErrorLogLmacTableInfo
    {
        public DumpErrorLogLmac2TableInfo(byte[] arr) : base(arr)
        {
        }
    }
}

/*
 * Continuation debug dump, parsed like DumpDbgInfo but skipping four extra bytes after the header;
 * each HeaderData access builds a new continuation wrapper.
 */
using Etw.Core.Api.WiFi.Data.FwData.General.Attributes;

namespace Etw.Core.Api.WiFi.Data.FwData.VersionFour.Dbg
{
    [EventType(14, 4, standAlone: true)]
    public class DumpContinuesDbgInfo : DumpDbgInfo
    {
        internal DumpContinuesDbgInfo(byte[] arr)
            : base(arr, 4)
        {
        }

        public new DbgmContinuesHeaderData HeaderData => new DbgmContinuesHeaderData(base.HeaderData);
    }
}

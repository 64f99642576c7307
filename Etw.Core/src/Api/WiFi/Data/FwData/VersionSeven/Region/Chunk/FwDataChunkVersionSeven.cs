/*
 * Parses exactly as the version-six FwDataChunk; it differs only in its EventType tag, 22 with 7.
 */
using Etw.Core.Api.WiFi.Data.FwData.General.Attributes;
using Etw.Core.Api.WiFi.Data.FwData.VersionSix.Region.Chunk;


namespace Etw.Core.Api.WiFi.Data.FwData.VersionSeven.Region.Chunk
{
    [EventType(22, 7)]
    public class FwDataChunkVersionSeven : FwDataChunk
    {
        internal FwDataChunkVersionSeven(byte[] arr) : base(arr)
        {
        }
    }
}

using System.Collections.Generic;
using System.Linq;
using Etw.Core.Api.WiFi.Data.FwData.General;
using Etw.Core.Api.WiFi.Data.FwData.General.Attributes;
using Etw.Core.Api.WiFi.Data.FwData.VersionSix.Region.Chunk;
using Etw.Core.Api.WiFi.Data.FwData.VersionSix.Region.Header;

namespace Etw.Core.Api.WiFi.Data.FwData.VersionSix.Region
{
    /// <summary>
    /// Version 6 region entry, event 43: a region header with the chunks gathered for it, in the
    /// order they arrived. It is built by the data provider, not read from an event.
    /// </summary>
    [EventType(43, 6)]
    public class RegionEntry : GenericInfo
    {
        public RegionEntry() : base(Enumerable.Empty<byte>().ToArray())
        {
        }

        public FwRegionHeaderData RegionHeader { get; set; }

        internal IList<FwDataChunk> InternalChunks { get; } = new List<FwDataChunk>();

        public IEnumerable<FwDataChunk> Chunks => InternalChunks;

        public override int EventReason => RegionHeader.EventReason;

        public override string ToString()
        {
            return $"{RegionHeader}, Chunks {InternalChunks.Count}";
        }
    }
}

using System;
using System.Collections.Generic;
using System.Linq;
using Etw.Core.Api.WiFi.Data.FwData.General;
using Etw.Core.Api.WiFi.Data.FwData.General.Attributes;

namespace Etw.Core.Api.WiFi.Data.FwData.VersionSix.Region.Chunk
{
    /// <summary>
    /// Version 6 data chunk, event 22. After the common header: TriggerId and RegionId (Int32) of the
    /// region it belongs to, ChunkIndex (UInt32), ChunkDataSize (Int32), then ChunkDataSize bytes.
    /// </summary>
    [EventType(22, 6)]
    public class FwDataChunk : GenericInfo
    {
        /// <summary>
        /// Builds an empty chunk whose fields are filled through the internal setters.
        /// </summary>
        internal FwDataChunk() : base(Enumerable.Empty<byte>().ToArray())
        {
        }

        internal FwDataChunk(byte[] arr) : base(arr)
        {
            TriggerId = BitConverter.ToInt32(arr, LastIndex);
            LastIndex += sizeof(int);
            RegionId = BitConverter.ToInt32(arr, LastIndex);
            LastIndex += sizeof(int);
            ChunkIndex = BitConverter.ToUInt32(arr, LastIndex);
            LastIndex += sizeof(uint);
            ChunkDataSize = BitConverter.ToInt32(arr, LastIndex);
            LastIndex += sizeof(int);
            // Take stops at the end of arr, so a short array yields fewer bytes while
            // ChunkDataSize keeps the declared value. A negative size yields none.
            ChunkData = arr.Skip(LastIndex).Take(ChunkDataSize).ToArray();
        }

        public int TriggerId { get; internal set; }

        public int RegionId { get; internal set; }

        public uint ChunkIndex { get; internal set; }

        public int ChunkDataSize { get; internal set; }

        /// <summary>
        /// Holds an array when built from bytes, though the type is a sequence.
        /// </summary>
        public IEnumerable<byte> ChunkData { get; internal set; }

        public override string ToString()
        {
            return $"{base.ToString()}, TriggerId {TriggerId}, RegionId {RegionId}, ChunkIndex {ChunkIndex}, ChunkDataSize {ChunkDataSize}";
        }
    }
}

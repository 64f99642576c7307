using System;
using System.Collections.Generic;
using System.Linq;
using Evdaren.Data.Region;

namespace Evdaren.Data.Dbg
{
    /// <summary>
    /// Yoyo Data interface for a debug monitor (debug buffer content) region dump
    /// </summary>
    public interface IDbgmFwRegionData : IFwRegionData
    {
        DbgmHeaderData HeaderData { get; }

        /// <summary>
        /// The buffer content as the parsers read it.
        /// </summary>
        IEnumerable<byte> DbgmDataBytes { get; }

        /// <summary>
        /// The same content as 32-bit words.
        /// </summary>
        IEnumerable<uint> DbgmData { get; }
    }

    public class DbgmFwRegionData : IDbgmFwRegionData
    {
        public int EventReason { get; set; }

        public DbgmHeaderData HeaderData { get; set; }

        public IEnumerable<byte> DbgmDataBytes { get; set; }

        /// <summary>
        /// Computed from DbgmDataBytes, which is what the parsers set; trailing bytes short of a
        /// word are left out.
        /// </summary>
        public IEnumerable<uint> DbgmData
        {
            get
            {
                var bytes = DbgmDataBytes?.ToArray() ?? Array.Empty<byte>();
                for (var i = 0; i + sizeof(uint) <= bytes.Length; i += sizeof(uint))
                {
                    yield return BitConverter.ToUInt32(bytes, i);
                }
            }
        }
    }
}

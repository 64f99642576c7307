/*
 * Parses a debug-dump event into header fields and a raw payload, or wraps an already built header
 * and payload, and exposes both through IDumpDbgInfo. The byte constructor lets GenericInfo read
 * the common prefix first, then continues from its cursor.
 */
using System.Collections.Generic;
using System.Linq;
using Etw.Core.Api.BT.Data.FwData.General;
using Etw.Core.Api.BT.Data.FwData.General.Attributes;
using Evdaren.Data.Dbg;

namespace Etw.Core.Api.BT.Data.FwData.BTVersionOne.Dbg
{
    [EventType(1, 4)]
    public class DumpDbgInfo : GenericInfo, IDumpDbgInfo
    {
        internal DumpDbgInfo(byte[] arr)
            : this(arr, 0)
        {
        }

        /// <summary>
        /// With 0 as offset, the four header integers sit at bytes 12, 16, 20 and 24, and the
        /// payload starts at byte 28. A nonzero offset shifts all of them by that many bytes.
        /// </summary>
        internal DumpDbgInfo(byte[] arr, int offSet)
            : base(arr)
        {
            //// In this offset, there is no type of event included
            this.LastIndex += offSet;

            var writePtr = System.BitConverter.ToInt32(arr, this.LastIndex);
            this.LastIndex += 4;
            var basePtr = System.BitConverter.ToInt32(arr, this.LastIndex);
            this.LastIndex += 4;
            var wraps = System.BitConverter.ToInt32(arr, this.LastIndex);
            this.LastIndex += 4;
            var buffSize = System.BitConverter.ToInt32(arr, this.LastIndex);
            this.LastIndex += 4;

            this.Buffer = arr.Skip(this.LastIndex).ToArray();

            // The current fragment repeats writePtr; its offset and the range count are 0 and 1.
            this.HeaderData = new DbgmHeaderData(
                    writePointer: writePtr,
                    basePointer: basePtr,
                    wrapsCount: wraps,
                    bufferSize: buffSize,
                    currentFragment: writePtr,
                    currentFragmentOffset: 0,
                    numberOfRanges: 1);
        }

        /// <summary>
        /// Built from parts: the base gets an empty array, so Core and Source stay 0 and
        /// EventReason comes only from the argument.
        /// </summary>
        public DumpDbgInfo(
                DbgmHeaderData header,
                IEnumerable<byte> buffer,
                int eventReason)
            : base(Enumerable.Empty<byte>().ToArray())
        {
            this.HeaderData = header;
            this.Buffer = buffer.ToArray();
            this.EventReason = eventReason;
        }

        public DbgmHeaderData HeaderData { get; }

        public byte[] Buffer { get; }

        public bool IsContinues => this.EventReason == 0x17A3;
    }
}

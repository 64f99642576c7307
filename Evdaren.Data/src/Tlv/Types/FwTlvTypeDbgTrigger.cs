/*
 * Decodes a debug trigger payload into eleven 32-bit fields followed by a trailing byte block. The
 * constructor lets the base class consume its own leading bytes, then continues from the inherited
 * ParsingIndex. It reads each UInt32 with BitConverter in the host's byte order. Each read is
 * guarded by a length check, but the index moves forward four bytes whether or not the read
 * happened, so field offsets never shift.
 */
using Evdaren.Data.Tlv.Attributes;
using Evdaren.Data.Tlv.Types.Enum;
using System;
using System.Linq;

namespace Evdaren.Data.Tlv.Types
{
    /// <summary>
    /// FW_TLV_DEBUG_TRIGGER_API_S_VER_1
    /// </summary>
    [FwTlvType(FwTlvTypes.FwTlvTypeDbgTrigger)]
    [FwTlvStructDebugType("FW_TLV_DEBUG_TRIGGER_API_S_VER_1", 1)]
    public class FwTlvTypeDbgTrigger : FwTlvDebugTypeBase
    {
        #region const members
        #endregion

        #region local and static properties
        public UInt32 TimePoint { get; }
        public UInt32 TriggerReason { get; }
        public UInt32 TriggerPolicyMask { get; }
        public UInt32 DumpDelayUsec { get; }
        public UInt32 OccurrencesLimit { get; }
        public UInt32 StopDumpLimit { get; }
        public UInt32 IgnoreConsecUsec { get; }
        public UInt32 ResetFwMask { get; }
        public UInt32 MultiDutTrigger { get; }
        public UInt32 RegionsListMask0 { get; }
        public UInt32 RegionsListMask1 { get; }
        public Byte[] Data { get; }
        #endregion

        #region constructors
        /// <summary>
        /// base(byteArray) must run first because it sets the ParsingIndex that this constructor
        /// starts from and then advances.
        /// </summary>
        internal FwTlvTypeDbgTrigger(Byte[] byteArray) : base(byteArray)
        {
            // A field whose four bytes are not all present keeps its default of zero. Once one
            // check fails every later check fails too, since the index only grows.
            if (byteArray.Length >= ParsingIndex + 4) {
                TimePoint = BitConverter.ToUInt32(byteArray, ParsingIndex);
            }
            ParsingIndex += sizeof(UInt32);
            if (byteArray.Length >= ParsingIndex + 4) {
                TriggerReason = BitConverter.ToUInt32(byteArray, ParsingIndex);
            }
            ParsingIndex += sizeof(UInt32);
            if (byteArray.Length >= ParsingIndex + 4) {
                TriggerPolicyMask = BitConverter.ToUInt32(byteArray, ParsingIndex);
            }
            ParsingIndex += sizeof(UInt32);
            if (byteArray.Length >= ParsingIndex + 4) {
                DumpDelayUsec = BitConverter.ToUInt32(byteArray, ParsingIndex);
            }
            ParsingIndex += sizeof(UInt32);
            if (byteArray.Length >= ParsingIndex + 4) {
                OccurrencesLimit = BitConverter.ToUInt32(byteArray, ParsingIndex);
            }
            ParsingIndex += sizeof(UInt32);
            if (byteArray.Length >= ParsingIndex + 4) {
                StopDumpLimit = BitConverter.ToUInt32(byteArray, ParsingIndex);
            }
            ParsingIndex += sizeof(UInt32);
            if (byteArray.Length >= ParsingIndex + 4) {
                IgnoreConsecUsec = BitConverter.ToUInt32(byteArray, ParsingIndex);
            }
            ParsingIndex += sizeof(UInt32);
            if (byteArray.Length >= ParsingIndex + 4) {
                ResetFwMask = BitConverter.ToUInt32(byteArray, ParsingIndex);
            }
            ParsingIndex += sizeof(UInt32);
            if (byteArray.Length >= ParsingIndex + 4) {
                MultiDutTrigger = BitConverter.ToUInt32(byteArray, ParsingIndex);
            }
            ParsingIndex += sizeof(UInt32);
            if (byteArray.Length >= ParsingIndex + 4) {
                RegionsListMask0 = BitConverter.ToUInt32(byteArray, ParsingIndex);
            }
            ParsingIndex += sizeof(UInt32);
            // Worked offsets: with a starting index of s, TimePoint sits at s, RegionsListMask1 at
            // s + 40, and Data begins at s + 44.
            if (byteArray.Length >= ParsingIndex + 4) {
                RegionsListMask1 = BitConverter.ToUInt32(byteArray, ParsingIndex);
            }
            ParsingIndex += sizeof(UInt32);
            // Data receives whatever follows the 44 fixed bytes; for a shorter payload Skip
            // returns nothing and Data is an empty array, not null.
            Data = byteArray.Skip(ParsingIndex).ToArray();
        }
        #endregion
    }
}

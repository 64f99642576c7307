/*
 * Parses a debug token full-configuration payload into fixed fields plus a trailing byte block. It
 * starts from the ParsingIndex left by the FwTlvDebugTypeBase constructor. Each field is read only
 * if enough bytes remain, yet the index advances regardless. Fields that do not fit stay zero.
 */
using Evdaren.Data.Tlv.Attributes;
using Evdaren.Data.Tlv.Types.Enum;
using System;
using System.Linq;

namespace Evdaren.Data.Tlv.Types
{
    /// <summary>
    /// FW_TLV_DEBUG_TOKEN_FULL_CFG_API_S_VER_1
    /// </summary>
    [FwTlvType(FwTlvTypes.FwTlvTypeDbgTokenFullCfg)]
    [FwTlvStructDebugType("FW_TLV_DEBUG_TOKEN_FULL_CFG_API_S_VER_1", 1)]
    public class FwTlvTypeDbgTokenFullCfg : FwTlvDebugTypeBase
    {
        #region const members
        #endregion

        #region local and static properties
        public Byte Id { get; }
        public Byte Group { get; }
        public UInt16 SeqNum { get; }
        public UInt32 NumOfCmds { get; }
        public UInt32 SizeOfCmd { get; }
        public Byte[] Data { get; }
        #endregion

        #region constructors
        /// <summary>
        /// base(byteArray) runs first and sets the ParsingIndex this constructor then advances.
        /// </summary>
        internal FwTlvTypeDbgTokenFullCfg(Byte[] byteArray) : base(byteArray)
        {
            // Offsets stay fixed even on short input: Id, Group, SeqNum, NumOfCmds and SizeOfCmd
            // take 1+1+2+4+4 = 12 bytes past the starting index.
            if (byteArray.Length >= ParsingIndex + 1) {
                Id = byteArray[ParsingIndex];
            }
            ParsingIndex += sizeof(Byte);
            if (byteArray.Length >= ParsingIndex + 1) {
                Group = byteArray[ParsingIndex];
            }
            ParsingIndex += sizeof(Byte);
            if (byteArray.Length >= ParsingIndex + 2) {
                SeqNum = BitConverter.ToUInt16(byteArray, ParsingIndex);
            }
            ParsingIndex += sizeof(UInt16);
            if (byteArray.Length >= ParsingIndex + 4) {
                NumOfCmds = BitConverter.ToUInt32(byteArray, ParsingIndex);
            }
            ParsingIndex += sizeof(UInt32);
            if (byteArray.Length >= ParsingIndex + 4) {
                SizeOfCmd = BitConverter.ToUInt32(byteArray, ParsingIndex);
            }
            ParsingIndex += sizeof(UInt32);
            // Data holds everything after those 12 bytes; if the index is past the end, Skip
            // yields nothing, so Data is an empty array rather than null.
            Data = byteArray.Skip(ParsingIndex).ToArray();
        }
        #endregion
    }
}

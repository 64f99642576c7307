/*
 * Parses a memory section record of three consecutive 32-bit values: Section at offset 0, Address
 * at 4 and Length at 8.
 */
using Evdaren.Data.Tlv.Attributes;
using Evdaren.Data.Tlv.Types.Enum;
using System;

namespace Evdaren.Data.Tlv.Types
{
    /// <summary>
    /// FW_TLV_MEMORY_SECTION_S
    /// </summary>
    [FwTlvType(FwTlvTypes.FwTlvTypeMemorySection)]
    [FwTlvStructType("FW_TLV_MEMORY_SECTION_S")]
    public class FwTlvTypeMemorySection : FwTlvTypeBase
    {
        #region const members
        #endregion

        #region local and static properties
        public UInt32 Section { get; }
        public UInt32 Address { get; }
        public UInt32 Length { get; }
        #endregion

        #region constructors
        internal FwTlvTypeMemorySection(Byte[] byteArray)
        {
            var index = 0;
            // Missing bytes never throw here; each property falls back to zero when its four bytes
            // lie out of range.
            if (byteArray.Length >= index + 4)
            {
                Section = BitConverter.ToUInt32(byteArray, index);
            }
            index += sizeof(UInt32);
            if (byteArray.Length >= index + 4)
            {
                Address = BitConverter.ToUInt32(byteArray, index);
            }
            index += sizeof(UInt32);
            // Length needs 12 bytes, so a 10-byte payload fills Section and Address only.
            if (byteArray.Length >= index + 4)
            {
                Length = BitConverter.ToUInt32(byteArray, index);
            }
        }
        #endregion
    }
}

/*
 * Parses a hardware type record of two 16-bit identifiers followed by two 4-byte raw arrays, at
 * offsets 0, 2, 4 and 8. The numbers use BitConverter's host byte order. The arrays are copied
 * byte by byte without interpretation.
 */
using Evdaren.Data.Tlv.Attributes;
using Evdaren.Data.Tlv.Types.Enum;
using System;

namespace Evdaren.Data.Tlv.Types
{
    /// <summary>
    /// FW_TLV_HW_TYPE_S
    /// </summary>
    [FwTlvType(FwTlvTypes.FwTlvTypeHwType)]
    [FwTlvStructType("FW_TLV_HW_TYPE_S")]
    public class FwTlvTypeHwType : FwTlvTypeBase
    {
        #region const members
        #endregion

        #region local and static properties
        public UInt16 MacType { get; }
        public UInt16 RadioId { get; }
        public Byte[] MacStepDash { get; }
        public Byte[] RadioStepDash { get; }
        #endregion

        #region constructors
        internal FwTlvTypeHwType(Byte[] byteArray)
        {
            var index = 0;
            if (byteArray.Length >= index + 2)
            {
                MacType = BitConverter.ToUInt16(byteArray, index);
            }
            index += sizeof(UInt16);
            if (byteArray.Length >= index + 2)
            {
                RadioId = BitConverter.ToUInt16(byteArray, index);
            }
            index += sizeof(UInt16);
            // The array is allocated only when all four bytes exist, so MacStepDash is null for
            // payloads under 8 bytes rather than partly filled.
            if (byteArray.Length >= index + 4)
            {
                MacStepDash = new Byte[4];
                for (var i = 0; i < 4; i++)
                {
                    MacStepDash[i] = byteArray[i + index];
                }
            }
            index += 4;
            // RadioStepDash needs 12 bytes; with exactly 8, MacStepDash is filled and this
            // property stays null.
            if (byteArray.Length >= index + 4)
            {
                RadioStepDash = new Byte[4];
                for (var i = 0; i < 4; i++)
                {
                    RadioStepDash[i] = byteArray[i + index];
                }
            }
        }
        #endregion
    }
}

/*
 * Reads a memory descriptor made of a destination address and a size, both UInt32, at offsets 0
 * and 4.
 */
using Evdaren.Data.Tlv.Attributes;
using Evdaren.Data.Tlv.Types.Enum;
using System;

namespace Evdaren.Data.Tlv.Types
{
    /// <summary>
    /// UCODE_IMAGE_MEM_DESC_S
    /// </summary>
    [FwTlvType(FwTlvTypes.FwTlvTypeMemDesc)]
    [FwTlvStructType("UCODE_IMAGE_MEM_DESC_S")]
    public class FwTlvTypeMemDesc : FwTlvTypeBase
    {
        #region const members
        #endregion

        #region local and static properties
        public UInt32 DestAddress { get; }
        public UInt32 Sz { get; }
        #endregion

        #region constructors
        internal FwTlvTypeMemDesc(Byte[] byteArray)
        {
            var index = 0;
            if (byteArray.Length >= index + 4)
            {
                DestAddress = BitConverter.ToUInt32(byteArray, index);
            }
            index += sizeof(UInt32);
            // Sz stays zero unless the payload has at least eight bytes; anything past byte 7 is
            // not examined.
            if (byteArray.Length >= index + 4)
            {
                Sz = BitConverter.ToUInt32(byteArray, index);
            }
        }
        #endregion
    }
}

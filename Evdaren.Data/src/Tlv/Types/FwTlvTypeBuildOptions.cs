/*
 * Reads the build-options TLV payload as one uint32 at offset 0; a payload shorter than four bytes
 * makes BitConverter throw.
 */
using System;
using Evdaren.Data.Tlv.Attributes;
using Evdaren.Data.Tlv.Types.Enum;

namespace Evdaren.Data.Tlv.Types
{
    [FwTlvType(FwTlvTypes.FwTlvTypeBuildOptions)]
    [FwTlvStructType("FW_TLV_BUILD_OPTIONS_S")]
    public class FwTlvTypeBuildOptions : FwTlvTypeBase
    {
        internal FwTlvTypeBuildOptions(byte[] byteArray)
        {
            Options = BitConverter.ToUInt32(byteArray, 0);
        }

        public uint Options { get; }
    }
}

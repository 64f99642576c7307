/*
 * Decodes a firmware TLV payload as UTF-8 text and exposes it as the build tag, with every NUL
 * character removed wherever it sits.
 */
using System.Text;
using Evdaren.Data.Tlv.Attributes;
using Evdaren.Data.Tlv.Types.Enum;

namespace Evdaren.Data.Tlv.Types
{
    [FwTlvType(FwTlvTypes.FwTlvTypeBuildTag)]
    [FwTlvStructType("FW_TLV_BUILD_TAG_S")]
    public class FwTlvBuildTag : FwTlvTypeBase
    {
        internal FwTlvBuildTag(byte[] byteArray)
        {
            // A null or empty payload gives an empty string without calling the decoder.
            BuildTag = byteArray == null || byteArray.Length == 0 ? string.Empty: Encoding.UTF8.GetString(byteArray, 0, byteArray.Length).Replace("\0", string.Empty) ?? "";
        }

        public string BuildTag { get; }
    }
}

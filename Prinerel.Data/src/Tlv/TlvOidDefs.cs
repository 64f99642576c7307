/*
 * Holds two adjacent uint identifier constants, named for TLV size and TLV info.
 */
namespace Prinerel.Data.WiFi.Tlv
{
    public static class TlvOidDefs
    {
        public const uint TlvSizeOid = 0xff400224;
        public const uint TlvInfoOid = 0xff400225;
    }
}

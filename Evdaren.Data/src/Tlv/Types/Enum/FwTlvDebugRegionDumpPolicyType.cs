namespace Evdaren.Data.Tlv.Types.Enum
{
    /// <summary>
    /// Dump policy of a debug region: a 16-bit field of the region TLV.
    /// </summary>
    public enum FwTlvDebugRegionDumpPolicyType : ushort
    {
        FwTlvDebugRegionDumpPolicyNone = 0
    }
}

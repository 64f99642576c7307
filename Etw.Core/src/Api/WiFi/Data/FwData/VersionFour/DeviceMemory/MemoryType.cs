/*
 * Numbers device memory kinds, and each member carries a MemoryTypeName attribute with a text
 * name.
 */
namespace Etw.Core.Api.WiFi.Data.FwData.VersionFour.DeviceMemory
{

    /// <summary>
    /// Values are set explicitly and are not contiguous: 4 to 7, 9 and 10 have no member, so
    /// Enum.IsDefined returns false for them.
    /// </summary>
    public enum MemoryType
    {
        [MemoryTypeName(Name = "DCCM_LMAC")]
        DccmLmac = 0,
        [MemoryTypeName(Name = "DCCM_UMAC")]
        DccmUmac = 1,
        [MemoryTypeName(Name = "SHARED_MEM")]
        Smem = 2,
        [MemoryTypeName(Name = "OMEM")]
        Omem = 3,
        [MemoryTypeName(Name = "CHMEM")]
        ChMem = 8,
        [MemoryTypeName(Name = "DCCM_LMAC2")]
        DccmLmac2 = 11,
        [MemoryTypeName(Name = "ICCM_LMAC")]
        IccmLmac = 12,
        [MemoryTypeName(Name = "ICCM_UMAC")]
        IccmUmac = 13,
        [MemoryTypeName(Name = "ICCM_LMAC2")]
        IccmLmac2 = 14
    }
}

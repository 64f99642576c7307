/*
 * Plain holder for six unsigned device identifier numbers, with no logic.
 */
namespace OEMToolsCore.Modules;

public struct DeviceInfo
{
    public uint VendorId { get; set; }
    public uint SubSystemVendorId { get; set; }
    public uint DeviceId { get; set; }
    public uint SubSystemId { get; set; }
    public uint RevisionId { get; set; }
    public uint BaseClassId { get; set; }
}

namespace Evdaren.Data.Pci.Data.Ver0
{
    /// <summary>
    /// Yoyo Data interface for Pci IOSF Data Struct - Version 0: the endpoint configuration header
    /// </summary>
    public interface IPciIOsfDataStructVer0 : IPciIOsfDataStruct
    {
        ushort VendorId { get; }
        ushort DeviceId { get; }
        ushort Command { get; }
        ushort Status { get; }
        byte RevisionId { get; }
        byte ProgIf { get; }
        byte SubClass { get; }
        byte BaseClass { get; }
        byte CacheLineSize { get; }
        byte LatencyTimer { get; }
        byte HeaderType { get; }
        byte Bist { get; }

        /// <summary>
        /// Base address registers 0 to 5
        /// </summary>
        uint[] BaseAddresses { get; }

        uint CardbusCisPtr { get; }
        ushort SubsystemVendorId { get; }
        ushort SubsystemId { get; }
        uint ExpansionRomBaseAddress { get; }
        byte CapabilitiesPtr { get; }
        byte InterruptLine { get; }
        byte InterruptPin { get; }
        byte MinGrant { get; }
        byte MaxLatency { get; }
    }
}

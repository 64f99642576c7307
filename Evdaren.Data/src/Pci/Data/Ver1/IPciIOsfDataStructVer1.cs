namespace Evdaren.Data.Pci.Data.Ver1
{
    /// <summary>
    /// Yoyo Data interface for Pci IOSF Data Struct - Version 1: the bridge configuration header
    /// </summary>
    public interface IPciIOsfDataStructVer1 : IPciIOsfDataStruct
    {
        /// <summary>
        /// These first twelve members come from the 16 bytes that every version shares.
        /// </summary>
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
        /// Base address registers 0 and 1
        /// </summary>
        uint[] BaseAddresses { get; }

        /// <summary>
        /// The bus numbers, IO and memory windows follow the two base address registers, in read
        /// order.
        /// </summary>
        byte PrimaryBus { get; }
        byte SecondaryBus { get; }
        byte SubordinateBus { get; }
        byte SecondaryLatency { get; }
        byte IoBase { get; }
        byte IoLimit { get; }
        ushort SecondaryStatus { get; }
        ushort MemoryBase { get; }
        ushort MemoryLimit { get; }
        byte CapabilitiesPtr { get; }
        byte InterruptLine { get; }
        byte InterruptPin { get; }
        ushort BridgeControl { get; }
    }
}

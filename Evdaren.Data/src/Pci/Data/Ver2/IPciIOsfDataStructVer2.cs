namespace Evdaren.Data.Pci.Data.Ver2
{
    /// <summary>
    /// Yoyo Data interface for Pci IOSF Data Struct - Version 2
    /// </summary>
    public interface IPciIOsfDataStructVer2 : IPciIOsfDataStruct
    {
        /// <summary>
        /// Vendor Id
        /// </summary>
        ushort VendorId { get; }

        /// <summary>
        /// Device Id
        /// </summary>
        ushort DeviceId { get; }

        /// <summary>
        /// Command
        /// </summary>
        ushort Command { get; }

        /// <summary>
        /// Status
        /// </summary>
        ushort Status { get; }

        /// <summary>
        /// Revision Id
        /// </summary>
        byte RevisionId { get; }

        /// <summary>
        /// Program Interface
        /// </summary>
        byte ProgIf { get; }

        /// <summary>
        /// Sub Class
        /// </summary>
        byte SubClass { get; }

        /// <summary>
        /// Base Class
        /// </summary>
        byte BaseClass { get; }

        /// <summary>
        /// Cache Line Size
        /// </summary>
        byte CacheLineSize { get; }

        /// <summary>
        /// Latency Timer
        /// </summary>
        byte LatencyTimer { get; }

        /// <summary>
        /// Header Type
        /// </summary>
        byte HeaderType { get; }

        /// <summary>
        /// Bist
        /// </summary>
        byte Bist { get; }

        /// <summary>
        /// Header
        /// </summary>
        IPciIOsfDataHeaderVer2 Header { get; }
    }
}

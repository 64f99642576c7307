namespace Evdaren.Data.Pci.Data.Ver2
{
    /// <summary>
    /// Yoyo Data interface for Pci IOSF Range Data
    /// </summary>
    public interface IPciIOsfRangeData
    {
        /// <summary>
        /// The Base register
        /// </summary>
        uint Base { get; }

        /// <summary>
        /// The Limit register
        /// </summary>
        uint Limit { get; }
    }
}

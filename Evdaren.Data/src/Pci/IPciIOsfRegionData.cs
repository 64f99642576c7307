using System.Collections.Generic;
using Evdaren.Data.Region;

namespace Evdaren.Data.Pci
{
    /// <summary>
    /// Yoyo Data interface for the PCI IOSF configuration space region dump
    /// </summary>
    public interface IPciIOsfRegionData : IFwRegionData
    {
        IPciIOsfData PciIOsfConfigData { get; }
    }

    /// <summary>
    /// The raw PCI configuration bytes; CastAs reads them as one version's structure.
    /// </summary>
    public interface IPciIOsfData
    {
        IEnumerable<byte> Data { get; }
    }

    public class PciIOsfRegionData : IPciIOsfRegionData
    {
        public int EventReason { get; set; }

        public IPciIOsfData PciIOsfConfigData { get; set; }
    }

    public class PciIOsfData : IPciIOsfData
    {
        public IEnumerable<byte> Data { get; set; }
    }
}

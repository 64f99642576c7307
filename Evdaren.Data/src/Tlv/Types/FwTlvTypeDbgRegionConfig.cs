/*
 * Models the region configuration union: the region parser fills at most one member, chosen by
 * region type, and the others stay null; the two scalar members are nullable so an unset value
 * differs from 0.
 */
namespace Evdaren.Data.Tlv.Types
{
    public class FwTlvTypeDbgRegionConfig : IFwTlvTypeUnion
    {
        public FwTlvTypeDbgDeviceAddress DeviceAddr { get; internal set; }
        public FwTlvTypeDbgRegionSpecialDeviceAddress SpecialDeviceAddr { get; internal set; }
        public FwTlvTypeDbgRegionFifos Fifos { get; internal set; }
        public FwTlvTypeDbgRegionErrorTableInternal ErrorTable { get; internal set; }
        public FwTlvTypeDbgRegionInternalBuffer InternalBuffer { get; internal set; }
        public uint? DramAllocationId { get; internal set; }
        public uint? TlvOutputBitMask { get; internal set; }
    }
}

/*
 * Holds the device-address form of a debug region's configuration, filled by the region parser
 * through internal setters.
 */
namespace Evdaren.Data.Tlv.Types
{
    public class FwTlvTypeDbgDeviceAddress
    {
        public uint SizeInBytes { get; internal set; }
        public uint AddressOffset { get; internal set; }
        public uint[] Addresses { get; internal set; }
    }
}

namespace WiFi.Core.Api.Oids.Data.Imp
{
    using System.Linq;
    using Types.Extensions.ByteExtensions;
    using WiFi.Core.Imp.Service.Windows.NativeWifi.Native;

    /// <summary>
    /// Reads and writes the raw bytes of a <see cref="WifiDecbOidPacket"/> header.
    /// </summary>
    public class WifiDecbOidPacketOperations : IDataOperations<WifiDecbOidPacket>
    {
        public WifiDecbOidPacketOperations(WifiDecbOidPacket packet)
        {
            OidDecbPacket = packet;
        }

        public WifiDecbOidPacket OidDecbPacket { get; set; }

        /// <summary>
        /// Zeroes the header; a dataLength above zero sets Length for a payload of that size.
        /// </summary>
        public void Clear(int dataLength = 0)
        {
            OidDecbPacket.Header = default;
            if (dataLength > 0)
            {
                OidDecbPacket.Length = (uint)OidDecbPacket.Size(dataLength);
            }
        }

        public void CopyFrom(IDataOperations<WifiDecbOidPacket> inpStruct)
        {
            inpStruct.Serialize(out var rawData);
            Deserialize(rawData);
        }

        public void CopyTo(IDataOperations<WifiDecbOidPacket> outStruct)
        {
            Serialize(out var rawData);
            outStruct.Deserialize(rawData);
        }

        /// <summary>
        /// Reads the header from the first HeaderSize bytes; a shorter array throws.
        /// </summary>
        public void Deserialize(byte[] rawData)
        {
            OidDecbPacket.Header = NativeStructBytes.FromBytes<WiFiDriverOidCommandExtendedHeader>(rawData);
        }

        public bool IsEqual(IDataOperations<WifiDecbOidPacket> structToComapare)
        {
            structToComapare.Serialize(out var other);
            Serialize(out var own);
            return own.SequenceEqual(other);
        }

        public void Serialize(out byte[] rawData)
        {
            rawData = OidDecbPacket.Header.GetBytes();
        }
    }
}

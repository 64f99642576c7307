namespace WiFi.Core.Api.Oids.Data.Imp
{
    using System.Linq;
    using Types.Extensions.ByteExtensions;
    using WiFi.Core.Imp.Service.Windows.NativeWifi.Native;

    /// <summary>
    /// Reads and writes the raw bytes of a <see cref="WifiDecbLhOidPacket"/> header.
    /// </summary>
    public class WifiDecbLhOidPacketOperations : IDataOperations<WifiDecbLhOidPacket>
    {
        public WifiDecbLhOidPacketOperations(WifiDecbLhOidPacket packet)
        {
            OidDecbLhOidPacket = packet;
        }

        public WifiDecbLhOidPacket OidDecbLhOidPacket { get; set; }

        /// <summary>
        /// Zeroes the header; this header has no length field, so dataLength is not used.
        /// </summary>
        public void Clear(int dataLength = 0)
        {
            OidDecbLhOidPacket.Header = default;
        }

        public void CopyFrom(IDataOperations<WifiDecbLhOidPacket> inpStruct)
        {
            inpStruct.Serialize(out var rawData);
            Deserialize(rawData);
        }

        public void CopyTo(IDataOperations<WifiDecbLhOidPacket> outStruct)
        {
            Serialize(out var rawData);
            outStruct.Deserialize(rawData);
        }

        /// <summary>
        /// Reads the header from the first HeaderSize bytes; a shorter array throws.
        /// </summary>
        public void Deserialize(byte[] rawData)
        {
            OidDecbLhOidPacket.Header = NativeStructBytes.FromBytes<WiFiDriverOidCommandHeader>(rawData);
        }

        public bool IsEqual(IDataOperations<WifiDecbLhOidPacket> structToComapare)
        {
            structToComapare.Serialize(out var other);
            Serialize(out var own);
            return own.SequenceEqual(other);
        }

        public void Serialize(out byte[] rawData)
        {
            rawData = OidDecbLhOidPacket.Header.GetBytes();
        }
    }
}

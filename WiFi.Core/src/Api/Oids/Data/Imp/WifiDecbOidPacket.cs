namespace WiFi.Core.Api.Oids.Data.Imp
{
    using System.Runtime.InteropServices;
    using WiFi.Core.Imp.Service.Windows.NativeWifi.Native;

    /// <summary>
    /// Inner OID packet: the driver's extended command header (total length, command, flags and
    /// the driver's return code) that the payload follows.
    /// </summary>
    public class WifiDecbOidPacket
    {
        /// <summary>
        /// 12 bytes: Length, Command, Flags, ReturnCode.
        /// </summary>
        public static readonly int HeaderSize = Marshal.SizeOf<WiFiDriverOidCommandExtendedHeader>();

        internal WiFiDriverOidCommandExtendedHeader Header;

        public WifiDecbOidPacket(uint command)
        {
            Header.CommandId = (ushort)command;
        }

        /// <summary>
        /// Header plus payload, in bytes.
        /// </summary>
        public uint Length { get => Header.Length; set => Header.Length = value; }

        public ushort Command { get => Header.CommandId; set => Header.CommandId = value; }

        public ushort Flags { get => Header.Flags; set => Header.Flags = value; }

        public uint ReturnCode { get => Header.ulReturnCode; set => Header.ulReturnCode = value; }

        /// <summary>
        /// Packet size for a payload of dataLength bytes.
        /// </summary>
        public int Size(int dataLength) => HeaderSize + dataLength;
    }
}

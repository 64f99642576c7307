namespace WiFi.Core.Api.Oids.Data.Imp
{
    using System.Runtime.InteropServices;
    using WiFi.Core.Imp.Service.Windows.NativeWifi.Native;

    /// <summary>
    /// Outer OID packet: the driver command header (OID number, command, reserved) in front of the
    /// inner packet. Command 1 asks for the OID's value, 2 applies a value.
    /// </summary>
    public class WifiDecbLhOidPacket
    {
        /// <summary>
        /// 8 bytes: OidId, Command, Reserved.
        /// </summary>
        public static readonly int HeaderSize = Marshal.SizeOf<WiFiDriverOidCommandHeader>();

        internal WiFiDriverOidCommandHeader Header;

        public WifiDecbLhOidPacket(uint oidId, ushort command, ushort reserved)
        {
            Header.OidId = oidId;
            Header.CommandId = command;
            Header.Reserved = reserved;
        }

        public uint OidId { get => Header.OidId; set => Header.OidId = value; }

        public ushort Command { get => Header.CommandId; set => Header.CommandId = value; }

        public ushort Reserved { get => Header.Reserved; set => Header.Reserved = value; }
    }
}

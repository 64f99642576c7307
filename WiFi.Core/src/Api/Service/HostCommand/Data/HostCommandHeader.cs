/*
 * Command and group identifiers naming a host command; Reserved stays zero.
 */
namespace WiFi.Core.Api.Service.HostCommand.Data
{
    public class HostCommandHeader
    {
        public byte CmdId { get; set; }

        public byte GroupId { get; set; }

        internal ushort Reserved { get; } = 0;
    }
}

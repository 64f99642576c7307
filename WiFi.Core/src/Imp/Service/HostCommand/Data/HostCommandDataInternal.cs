/*
 * Frame sent to the driver for a host command: the ids, the payload length, queue 9 by default and
 * a response-required flag fixed at 1.
 */
namespace WiFi.Core.Imp.Service.HostCommand.Data
{
    internal class HostCommandDataInternal
    {
        public byte CmdId { get; set; }
        public byte GroupId { get; set; }

        internal ushort Reserved { get; } = 0;

        internal uint Length { get; set; } = 0;

        internal uint QueueId { get; set; } = 9u;

        internal uint ResponseRequired { get; } = 1u;

        internal byte[] Data { get; } = new byte[HostCommandDataDefs.HostCommandMaxBufferSize];
    }
}

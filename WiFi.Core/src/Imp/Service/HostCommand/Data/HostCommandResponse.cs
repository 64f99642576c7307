/*
 * Reply buffer polled from the driver; Status drives the polling, and Length counts the payload
 * bytes after the first four.
 */
namespace WiFi.Core.Imp.Service.HostCommand.Data
{
    internal class HostCommandResponse
    {
        internal ResponseStatus Status { get; set; }

        internal uint Length { get; set; } = 0;

        internal byte[] Data { get; set; } = new byte[HostCommandDataDefs.HostCommandMaxBufferSize];

        internal uint QueueId { get; set; } = 9u;
    }
}

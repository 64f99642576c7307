/*
 * Completed reply: its status, its payload stripped of the four-byte prefix, and its stated
 * length.
 */
namespace WiFi.Core.Imp.Service.HostCommand.Data
{
    internal sealed class HostCommandResponseInternal
    {
        internal ResponseStatus Status { get; set; }

        internal byte[] Data { get; set; }

        internal uint Length { get; set; }
    }
}

/*
 * Pairs a command header with a payload object that HostCommandService serializes before sending.
 */
namespace WiFi.Core.Api.Service.HostCommand.Data
{
    public class HostCommandData<THostCommandType> where THostCommandType : class
    {
        public HostCommandHeader Header { get; set; }

        public THostCommandType Data { get; set; }
    }
}

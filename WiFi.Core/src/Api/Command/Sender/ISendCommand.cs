/*
 * Sends a typed command payload and can flag that a response is required.
 */
namespace WiFi.Core.Api.Command.Sender
{
    public interface ISendCommand<in T>
    {
        int SendHostCommand(uint commandId, T commandData, bool responseRequired);
    }
}

/*
 * Declares how a command's response is fetched into a value the caller supplies, with an integer
 * status returned.
 */
using WiFi.Core.Api.Serialization;

namespace WiFi.Core.Api.Command.Responder
{
    public interface ICommandResponse<T>
    {
        int GetCommandResponse(uint commandId, ref T data);
    }


}

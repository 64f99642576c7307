/*
 * Contract for queued messages: a type tag plus the JSON that gets posted.
 */
namespace OEMToolsCore.Messages
{
    public interface IMessage
    {
        string MessageType { get; set; }

        string ToJson();

        string ToString();
    }
}

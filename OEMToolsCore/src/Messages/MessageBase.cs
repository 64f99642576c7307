using Newtonsoft.Json;

namespace OEMToolsCore.Messages;

/// <summary>
/// Base class for messages interaction with the UI.
/// </summary>
[Serializable]
public abstract class MessageBase<T> :
    IMessage
{
    #region Constructors

    /// <summary>
    /// Initializes a new instance of the <see cref="MessageBase{T}"/> class.
    /// </summary>
    /// <param name="type">Type</param>
    public MessageBase(string type)
    {
        // MessageType is serialized first as "type" because of Order = -2, ahead of "data".
        MessageType = type;
    }

    #endregion

    #region Properties

    /// <summary>
    /// Get the message type.
    /// </summary>
    [JsonProperty("type", Order = -2)]
    public string MessageType { get; set; } = string.Empty;

    /// <summary>
    /// Message Data.
    /// </summary>
    [JsonProperty("data")]
    public T? Data { get; protected set; }

    #endregion

    #region Overridden members

    public string ToJson()
    {
        return JsonConvert.SerializeObject(this, Formatting.Indented);
    }

    /// <summary>
    /// Calling ToString through IMessage returns indented JSON, while subclasses override the class
    /// ToString to return plain text.
    /// </summary>
    string IMessage.ToString()
    {
        return JsonConvert.SerializeObject(this, Formatting.Indented);
    }

    #endregion

    #region Public Methods

    /// <summary>
    /// Get the message type.
    /// </summary>
    /// <returns></returns>
    public string GetMessageType()
    {
        return MessageType;
    }

    #endregion
}

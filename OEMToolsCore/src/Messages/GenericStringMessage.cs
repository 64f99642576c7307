namespace OEMToolsCore.Messages;

/// <summary>
///     Generic string message.
///     Used for sending string data through IPC communication with "data" attribute.
/// </summary>
public class GenericStringMessage :
     MessageBase<string>
{
    #region Constructors

    /// <summary>
    /// Initializes a new instance of the <see cref="GenericStringMessage"/> class.
    /// </summary>
    /// <param name="type">Message Type.</param>
    /// <param name="data">Data.</param>
    public GenericStringMessage(string type, string data) :
        base(type)
    {
        // Data may be null; ToString turns null into an empty string.
        Data = data;
    }

    #endregion

    #region Overridden Members

    public override string ToString()
    {
        return Data ?? string.Empty;
    }

    #endregion
}

namespace OEMToolsCore.Messages;

/// <summary>
///     Keep Alive Message.
/// </summary>
public class KeepAliveMessage : GenericStringMessage
{
    #region Private Fields

    /// <summary>
    /// The keep-alive message always carries this fixed type and payload.
    /// </summary>
    private const string DATA = "alive";
    private const string MESSAGE_TYPE = "Backend Status";

    #endregion

    #region Constructors

    /// <summary>
    /// Initializes a new instance of the <see cref="KeepAliveMessage"/> class.
    /// </summary>
    public KeepAliveMessage() :
        base(MESSAGE_TYPE, DATA)
    {
    }

    #endregion
}

namespace OEMToolsCore.Messages;

/// <summary>
/// Message which response for about command.
/// </summary>
public class AboutMessage :
     MessageBase<AboutSubMessage>
{
    #region Private Fields

    /// <summary>
    /// The value written to the "type" field of the JSON message.
    /// </summary>
    private const string MESSAGE_TYPE = "about";

    #endregion

    #region Constructors

    /// <summary>
    /// Initializes a new instance of the <see cref="AboutMessage"/> class.
    /// </summary>
    public AboutMessage() :
        base(MESSAGE_TYPE)
    {
        // Data is set here, so ToString can dereference it without a null check.
        this.Data = new AboutSubMessage();
    }

    #endregion

    #region Public Methods

    public override string ToString()
    {
        return Data.ToString();
    }

    #endregion
}

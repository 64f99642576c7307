namespace OEMToolsCore.Messages;

/// <summary>
/// Message interface.
/// </summary>
public interface IMessage
{
    #region Public Methods

    /// <summary>
    /// Get the message type.
    /// </summary>
    /// <returns></returns>
    string GetMessageType();

    /// <summary>
    /// Get the message as a string.
    /// </summary>
    /// <returns></returns>
    string ToString();

    #endregion
}

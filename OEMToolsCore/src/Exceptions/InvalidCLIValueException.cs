namespace OEMToolsCore.Exceptions;

/// <summary>
///     Invalid CLI value exception.
/// </summary>
public class InvalidCLIValueException : Exception
{
    #region Constructors

    /// <summary>
    ///     Exception cotr.
    /// </summary>
    /// <param name="value"></param>
    public InvalidCLIValueException(string value) :
        base($"Invalid CLI value: \"{value}\".")
    {
    }

    #endregion
}

namespace OEMToolsCore.Exceptions;

/// <summary>
///     Invalid Argument exception.
///     Used when an argument is invalid for OEM Tools SDK calling.
/// </summary>
public class InvalidArgumentException : Exception
{
    #region Constructors

    /// <summary>
    ///     Exception ctor.
    /// </summary>
    /// <param name="argumentName">Invalid argument name.</param>
    /// <param name="invalidValue">Argument invalid value.</param>
    public InvalidArgumentException(string argumentName, string invalidValue) :
        base($"Invalid \"{argumentName}\" argument value: {invalidValue}")
    {
    }

    #endregion
}

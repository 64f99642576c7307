namespace OEMToolsCore.Exceptions;

/// <summary>
///     Missing expected argument exception.
///     Used when an OEM Tools SDK call is missing an expected argument.
/// </summary>
public class MissingExpectedArgumentException<T> : Exception where T : Enum
{
    #region Constructors

    /// <summary>
    ///     Exception ctor.
    /// </summary>
    /// <param name="argument">Missing expected argument.</param>
    public MissingExpectedArgumentException(T argument) :
        base($"Missing expected argument: {argument}")
    {
    }

    #endregion
}

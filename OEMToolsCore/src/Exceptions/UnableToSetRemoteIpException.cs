namespace OEMToolsCore.Exceptions;

/// <summary>
///     Unable to set remote IP exception.
/// </summary>
public class UnableToSetRemoteIpException : Exception
{
    #region Constructors

    /// <summary>
    ///     Exception ctor.
    /// </summary>
    public UnableToSetRemoteIpException() :
        base("Unable to set remote IP since a connection is already established.")
    {
    }

    #endregion
}

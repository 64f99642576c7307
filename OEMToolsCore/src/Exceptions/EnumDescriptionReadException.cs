namespace OEMToolsCore.Exceptions;

/// <summary>
///     The enum description read exception.
/// </summary>
public class EnumDescriptionReadException : Exception
{
    #region Constructors

    /// <summary>
    ///     Exception ctor.
    /// </summary>
    /// <param name="descripton">Description to show in the error message.</param>
    public EnumDescriptionReadException(string descripton) : base($"Failed to read enum descripton: {descripton}")
    {
    }

    #endregion
}

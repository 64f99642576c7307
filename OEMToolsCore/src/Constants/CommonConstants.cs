namespace OEMToolsCore.Constants;

/// <summary>
/// Named numbers used as the upper bounds of margining sweeps.
/// </summary>
public static class CommonConstants
{
    public const int SEVEN = 7;
    public const int FIFTEEN = 15;
    public const int THIRTY_ONE = 31;
    public const int THIRTY_SIX = 36;
    public const int TWO_HUNDRED_FIFTY_FIVE = 255;
}

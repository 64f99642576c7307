namespace OEMToolsCore.Enums
{
    /// <summary>
    /// Values are cast from integers returned by the wrappers, so the member order must match their
    /// numbering. Unknown means detection failed.
    /// </summary>
    public enum HwType
    {
        Wilkins1,
        Wilkins2,
        Sandy,
        Stone,
        Stone1,
        Lightning1,
        Lightning,
        Snowfield,
        Snowfield1,
        Windstorm,
        Cleavland,
        Thunder,
        Thunder1,
        Jefferson,
        Jefferson1,
        Jefferson1D,
        Harrison,
        Harrison1D,
        Sunny,
        Cedar,
        Cyclone,
        Garfield2,
        Typhoon,
        Garfield4,
        Johnson,
        Monroe,
        Fillmore2,
        Fillmore4,
        Madison,
        Gale,
        Misty,
        Unknown,
        All
    }
}

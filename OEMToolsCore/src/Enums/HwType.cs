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
        All,
        // Chip names used by CituInfra, CITUBackend and the test doubles; numbered after All so the
        // values above stay as they are.
        We_Ge_650,
        We_Be_650,
        We_Gf_750,
        We_Be_7260r2,
        We_Be_722,
        We_Gf_756,
        WeBeFamilyHr,
        WeBz_BE_Ra,
        WeBz_GE_Ra,
        WeBz_BE_Favg2,
        WeBz_BE_U24,
        WeBz_GE_U24,
        WeBz_HR_U24,
        WeBz_HI_U24,
        CoralLp,
        CoralStdF0,
        GvlCx,
        CyclonePeakF1,
        CyclonePeakF1Lp,
        CyclonePeakF1UltraLp,
        CyclonePeakF1CxLp,
        CyclonePeakF1_1,
        HANA,
        MERCURY,
        // The Cmb chips are the STEP (U24) chips: they take the STEP bus and the STEP marginal and
        // Mpbr tests.
        CmbA0 = WeBz_BE_U24,
        CmbB0 = WeBz_GE_U24,
        CmbB1 = WeBz_HR_U24
    }
}

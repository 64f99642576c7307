namespace OEMToolsCore.Enums
{
    /// <summary>
    /// ResetDriver switches on the wrapper's own MacType, not on this enum.
    /// </summary>
    public enum MacType
    {
        Pulsar,
        Thunder,
        Quasar,
        QnJ,
        Solar,
        SolarF,
        Typhoon,
        Sunny,
        Magnetar,
        Blazar,
        Gale,
        BnJ,
        // MAC families that CituInfra's marginal test picks its margining masks by.
        Integrated,
        General,
        SnjB3d,
        BxtF1,
        HrPIqspM,
        GenLp
    }
}

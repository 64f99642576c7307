namespace WiFi.Core.Imp.Service.Register.Data
{
    /// <summary>
    /// Hardware sections enumeration
    /// </summary>
    internal enum HwBlockTypes : uint
    {
        /// <summary>
        /// The values are explicit and uint-backed, so they stay fixed when passed as raw numbers;
        /// do not renumber them.
        /// </summary>
        Periph = 0,
        Cnvi = 1,
        Cnvr = 2,
        Wmal = 3,
        Wpal = 4,
    }
}

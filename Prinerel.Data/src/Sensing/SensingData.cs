namespace Prinerel.Data.Sensing
{
    /// <summary>
    /// Bodies that the tray app posts to SensingService on a lid or power-source change.
    /// </summary>
    public class LidStateData
    {
        public bool LidState { get; set; }
    }

    public class PowerSourceData
    {
        /// <summary>
        /// "AC" or "DC".
        /// </summary>
        public string PowerSource { get; set; }
    }

    public enum PowerSource
    {
        AC,
        DC
    }
}

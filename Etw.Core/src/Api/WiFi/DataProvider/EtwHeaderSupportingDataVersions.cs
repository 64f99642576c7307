namespace Etw.Core.Api.WiFi.DataProvider
{
    /// <summary>
    /// Event versions of the firmware records that are grouped into dump regions.
    /// </summary>
    public enum EtwHeaderSupportingDataVersions
    {
        EtwDataVersionSix = 6,
        EtwDataVersionSeven = 7,
    }
}

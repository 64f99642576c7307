/*
 * Parses exactly as the version-six FwRegionHeaderData; it differs only in its EventType tag, 21
 * with 7.
 */
using Etw.Core.Api.WiFi.Data.FwData.General.Attributes;
using Etw.Core.Api.WiFi.Data.FwData.VersionSix.Region.Header;


namespace Etw.Core.Api.WiFi.Data.FwData.VersionSeven.Region.Header
{
    [EventType(21, 7)]
    public class FwRegionHeaderDataVersionSeven : FwRegionHeaderData
    {
        internal FwRegionHeaderDataVersionSeven(byte[] arr) : base(arr)
        {
        }
    }
}

/*
 * Adds nothing to RegionEntry except the EventType tag 43 with 7.
 */
using Etw.Core.Api.WiFi.Data.FwData.General.Attributes;
using Etw.Core.Api.WiFi.Data.FwData.VersionSix.Region;

namespace Etw.Core.Api.WiFi.Data.FwData.VersionSeven.Region
{
    [EventType(43, 7)]
    public class RegionEntryVersionSeven : RegionEntry
    {
    }
}

/*
 * Adds helpers to region headers: a two-line text with the region id and type, and version checks
 * that read the version from the header's EventTypeAttribute.
 */
using System.Reflection;
using System.Text;
using Etw.Core.Api.WiFi.Data.FwData.General.Attributes;
using Etw.Core.Api.WiFi.Data.FwData.VersionSix.Region.Header;

namespace Etw.Core.Api.Extensions.Data.FwData.VersionSix
{
    public static class FwRegionHeaderDataExtensions
    {
        public static string ToStringYoyoFormat(this FwRegionHeaderData regionHeader)
        {
            var strFormat = new StringBuilder();
            strFormat.AppendLine($"RegionID={regionHeader.YoyoHeader.RegionId}");
            strFormat.AppendLine($"RegionType={regionHeader.YoyoHeader.RegionType}");

            return strFormat.ToString();
        }

        public static bool IsVersionSix(this FwRegionHeaderData regionHeader)
        {
            return HeaderEqualsToVersion(regionHeader, 6);
        }

        public static bool IsVersionSeven(this FwRegionHeaderData regionHeader)
        {
            return HeaderEqualsToVersion(regionHeader, 7);
        }

        private static bool HeaderEqualsToVersion(FwRegionHeaderData regionHeader, int version)
        {
            // Uses the runtime type, so a subclass must carry the attribute or inherit it; without
            // one GetCustomAttribute returns null and reading Version throws.
            return regionHeader.GetType().GetCustomAttribute<EventTypeAttribute>().Version == version;
        }
    }
}

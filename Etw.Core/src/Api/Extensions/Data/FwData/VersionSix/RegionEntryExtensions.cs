/*
 * Maps each region entry to the region data built from its chunks and header, running the
 * conversions in order of region type.
 */
using System.Collections.Generic;
using System.Linq;
using Etw.Core.Api.WiFi.Data.FwData.VersionSix.Region;
using Evdaren.Data.Region;

namespace Etw.Core.Api.Extensions.Data.FwData.VersionSix
{
    public static class RegionEntryExtensions
    {
        public static IDictionary<RegionEntry, IFwRegionData> ToFwRegionDatasMap(
            this IEnumerable<RegionEntry> regionEntries)
        {
            var regionEntriesList = regionEntries.OrderBy(region => region.RegionHeader.YoyoHeader.RegionType).ToList();
            var fwRegionDatasMap = new Dictionary<RegionEntry, IFwRegionData>();

            regionEntriesList.ForEach(regionEntry =>
                                      {
                                          // A Dictionary makes no promise about enumeration order,
                                          // so the sort only orders the conversion calls; entries
                                          // that compare equal as keys overwrite earlier ones.
                                          fwRegionDatasMap[regionEntry] =
                                              FwDataChunkExtensions.ToFwRegionInfo(regionEntry.Chunks,
                                                  regionEntry.RegionHeader);
                                      });

            return fwRegionDatasMap;
        }
    }
}

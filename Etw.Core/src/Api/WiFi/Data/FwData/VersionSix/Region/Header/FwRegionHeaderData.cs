using System;
using System.Reflection;
using Etw.Core.Api.WiFi.Data.FwData.General;
using Etw.Core.Api.WiFi.Data.FwData.General.Attributes;
using Evdaren.Data.Region;

namespace Etw.Core.Api.WiFi.Data.FwData.VersionSix.Region.Header
{
    /// <summary>
    /// Version 6 region header, event 21. After the common header: TriggerId, RegionId, RegionType,
    /// RegionSubType, RegionSubTypeVer, RegionDataSize and NumberOfRanges as Int32, then the
    /// zero-terminated region name. The chunks of the region carry the same TriggerId and RegionId.
    /// </summary>
    [EventType(21, 6)]
    public class FwRegionHeaderData : GenericInfo
    {
        internal FwRegionHeaderData(byte[] arr) : base(arr)
        {
            TriggerId = BitConverter.ToInt32(arr, LastIndex);
            LastIndex += sizeof(int);
            var regionId = BitConverter.ToInt32(arr, LastIndex);
            LastIndex += sizeof(int);
            var regionType = BitConverter.ToInt32(arr, LastIndex);
            LastIndex += sizeof(int);
            var regionSubType = BitConverter.ToInt32(arr, LastIndex);
            LastIndex += sizeof(int);
            var regionSubTypeVer = BitConverter.ToInt32(arr, LastIndex);
            LastIndex += sizeof(int);
            RegionDataSize = BitConverter.ToInt32(arr, LastIndex);
            LastIndex += sizeof(int);
            var numberOfRanges = BitConverter.ToInt32(arr, LastIndex);
            LastIndex += sizeof(int);
            // Read last, after the seven Int32 fields, so the name starts at offset 48.
            var regionName = GetString(arr);

            // RegionDataSize is kept both as a property and as Length in the header. Version is
            // taken from the EventType attribute of the runtime type, 6 for this class.
            YoyoHeader = new YoyoRegionHeader
            {
                RegionId = regionId,
                RegionType = regionType,
                RegionSubType = regionSubType,
                RegionSubTypeVer = regionSubTypeVer,
                Length = RegionDataSize,
                NumberOfRanges = numberOfRanges,
                HeaderDescriptor = new YoyoRegionHeaderDescriptor
                {
                    Version = GetType().GetCustomAttribute<EventTypeAttribute>().Version,
                    RegionName = regionName
                }
            };
        }

        public int TriggerId { get; }

        public int RegionDataSize { get; }

        public YoyoRegionHeader YoyoHeader { get; }

        public override string ToString()
        {
            // The constructor always sets YoyoHeader and its descriptor, so these reads never meet
            // a null header.
            return $"{base.ToString()}, TriggerId {TriggerId}, RegionId {YoyoHeader.RegionId}, RegionType {YoyoHeader.RegionType}, Name {YoyoHeader.HeaderDescriptor.RegionName}";
        }
    }
}

using System;
using System.Linq;
using Etw.Core.Api.WiFi.Data.FwData.General;
using Etw.Core.Api.WiFi.Data.FwData.General.Attributes;
using Evdaren.Data.Defs;
using Evdaren.Data.Region;
using Evdaren.Data.Software;

namespace Etw.Core.Api.WiFi.Data.FwData.VersionSix.Software
{
    /// <summary>
    /// Version 6 software info record, event 25, turned into the software info region of a dump. Its
    /// common fields follow the version 4 software info: the common header, BuildDay, BuildMonth,
    /// BuildYear (Int16), the zero-terminated build tag, uCode build type and sub type, HwStep (bytes),
    /// HwType (Int16), RF id flavor, dash and step (bytes), RF id type (Int16) and the four Int32 MAC
    /// versions. Version 6 may end with the two 4-byte PHY flags.
    /// </summary>
    [EventType(25, 6)]
    public class YoyoDumpDeviceSwInfo : GenericInfo
    {
        protected YoyoDumpDeviceSwInfo() : base(Enumerable.Empty<byte>().ToArray())
        {
        }

        internal YoyoDumpDeviceSwInfo(byte[] arr) : this()
        {
            FillCommonProps(arr);

            if (arr.Length == LastIndex)
                return;
            SwInfoData.PhyJacket = BitConverter.ToBoolean(arr, LastIndex);
            LastIndex += 4;
            SwInfoData.PhyCdb = BitConverter.ToBoolean(arr, LastIndex);
            LastIndex += 4;
        }

        public YoyoDumpSwInfo SwInfoData { get; } = new YoyoDumpSwInfo();

        /// <summary>
        /// The header of the software info region, as the dump parser gives it.
        /// </summary>
        public YoyoRegionHeader RegionHeader { get; } = new YoyoRegionHeader
        {
            RegionId = -1,
            RegionType = (int)FwYoyoDbgRegionTypes.FwTlvDebugRegionTypeImageInfo,
            NumberOfRanges = 1,
            HeaderDescriptor = new YoyoRegionHeaderDescriptor { RegionName = "dump_info" }
        };

        /// <summary>
        /// The time of the dump when the record carries it, else null.
        /// </summary>
        public DateTime? SystemTime { get; protected set; }

        /// <summary>
        /// Reads the common header and the common software fields from the start of arr and leaves
        /// LastIndex after them.
        /// </summary>
        protected void FillCommonProps(byte[] arr)
        {
            ArrBytes = arr;
            Core = BitConverter.ToInt32(arr, 0);
            Source = BitConverter.ToInt32(arr, 4);
            EventReason = BitConverter.ToInt32(arr, 8);
            LastIndex = 20;

            // Build day, month and year are not part of the region.
            LastIndex += 4;
            SwInfoData.BuildTag = GetString(arr);
            LastIndex++;
            SwInfoData.uCodeBuildType = arr[LastIndex++];
            SwInfoData.uCodeBuildSubType = arr[LastIndex++];
            SwInfoData.HwStep = arr[LastIndex++];
            SwInfoData.HwType = BitConverter.ToInt16(arr, LastIndex);
            LastIndex += 2;
            SwInfoData.RfIdflavor = arr[LastIndex++];
            SwInfoData.RfIdDash = arr[LastIndex++];
            SwInfoData.RfIdStep = arr[LastIndex++];
            SwInfoData.RfIdType = BitConverter.ToInt16(arr, LastIndex);
            LastIndex += 2;
            SwInfoData.LowerMacMajorVersion = BitConverter.ToInt32(arr, LastIndex);
            LastIndex += 4;
            SwInfoData.LowerMacMinorVersion = BitConverter.ToInt32(arr, LastIndex);
            LastIndex += 4;
            SwInfoData.UpperMacMajorVersion = BitConverter.ToInt32(arr, LastIndex);
            LastIndex += 4;
            SwInfoData.UpperMacMinorVersion = BitConverter.ToInt32(arr, LastIndex);
            LastIndex += 4;

            SwInfoData.TriggerReason = EventReason;
            SwInfoData.FwImageName = $"0x{SwInfoData.HwType}-0x{SwInfoData.RfIdType}";
        }

        public virtual string YoyoDumpDeviceSwInfoToString()
        {
            return $"{base.ToString()}, {SwInfoData}";
        }

        public override string ToString()
        {
            return YoyoDumpDeviceSwInfoToString();
        }
    }
}

/*
 * Decodes a version-seven software info record into SwInfoData. After FillCommonProps, it reads a
 * debug monitor mode byte and five image type and name pairs. An optional PHY flag block and an
 * optional build timestamp follow. Each optional block is read only when the array does not end
 * exactly before it.
 */
using System;
using Etw.Core.Api.WiFi.Data.FwData.General.Attributes;
using Etw.Core.Api.WiFi.Data.FwData.VersionSix.Software;
using Evdaren.Data.Software;

namespace Etw.Core.Api.WiFi.Data.FwData.VersionSeven.Software
{
    [EventType(25, 7)]
    public class YoyoDumpDeviceSwInfoVersionSeven : YoyoDumpDeviceSwInfo
    {
        /// <summary>
        /// No base constructor arguments are passed, so the base's parameterless constructor runs
        /// and all parsing goes through FillCommonProps.
        /// </summary>
        internal YoyoDumpDeviceSwInfoVersionSeven(byte[] arr) 
        {
            FillCommonProps(arr);

            SwInfoData.DebugMonitorMode = (DebugBufferLocation)arr[LastIndex];
            LastIndex += 1;
            for (var i = 0; i < 5; i++) // Hard coded number
            {
                // Each pair is a 32-bit image type and a name from GetString, then one more byte
                // is skipped before the next pair.
                var type = (FwTlvDebugImageType) BitConverter.ToInt32(arr, LastIndex);
                LastIndex += 4;
                var name = GetString(arr);
                LastIndex += 1;
                SwInfoData.ImageTypesToImageNamesMap.Add(Tuple.Create(type, name));
            }

            if (arr.Length == LastIndex)
                return;
            SwInfoData.PhyJacket = BitConverter.ToBoolean(arr, LastIndex);
            LastIndex += 4;
            SwInfoData.PhyCdb = BitConverter.ToBoolean(arr, LastIndex);
            LastIndex += 4;

            if (arr.Length == LastIndex)
                return;

            var buildYear = BitConverter.ToUInt16(arr, LastIndex);
            LastIndex += 2;
            var buildMonth = BitConverter.ToUInt16(arr, LastIndex);
            LastIndex += 2;
            // The third 16-bit field is read and discarded. DateTime throws
            // ArgumentOutOfRangeException if any stored part is out of range, such as month 0.
            BitConverter.ToUInt16(arr, LastIndex);
            LastIndex += 2;
            var buildDay = BitConverter.ToUInt16(arr, LastIndex);
            LastIndex += 2;
            var buildHour = BitConverter.ToUInt16(arr, LastIndex);
            LastIndex += 2;
            var buildMinute = BitConverter.ToUInt16(arr, LastIndex);
            LastIndex += 2;
            var buildSecond = BitConverter.ToUInt16(arr, LastIndex);
            LastIndex += 2;
            var buildMilliseconds = BitConverter.ToUInt16(arr, LastIndex);
            LastIndex += 2;

            SystemTime = new DateTime(buildYear, buildMonth, buildDay, buildHour, buildMinute, buildSecond,
                buildMilliseconds);
        }
        

        public override string YoyoDumpDeviceSwInfoToString()
        {
            return SwInfoData.ToString();
        }
    }
}

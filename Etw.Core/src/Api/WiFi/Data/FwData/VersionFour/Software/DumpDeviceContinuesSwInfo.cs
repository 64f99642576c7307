/*
 * Decodes a device software and hardware identification record, read sequentially from LastIndex.
 * It holds build date bytes with a 16-bit year, a zero-terminated build tag, byte and 16-bit
 * hardware and RF identifiers, and then four 32-bit version numbers. Unlike DumpDeviceSwInfo, it
 * reads no trailing PHY flags and leaves LastIndex on the last version value.
 */
using Etw.Core.Api.WiFi.Data.FwData.General;
using Etw.Core.Api.WiFi.Data.FwData.General.Attributes;
using System;
using System.Linq;
using System.Text;
using Logger.Core;

namespace Etw.Core.Api.WiFi.Data.FwData.VersionFour.Software
{
    [EventType(24, 4)]
    public class DumpDeviceContinuesSwInfo : GenericInfo
    {
        internal DumpDeviceContinuesSwInfo(byte[] arr) : base(arr)
        {
            BuildDay = arr[LastIndex];
            LastIndex++;
            BuildMonth = arr[LastIndex];
            LastIndex++;
            BuildYear = BitConverter.ToInt16(arr, LastIndex);
            LastIndex += 2;
            // The lambda stops at the first zero byte and bumps LastIndex once for each tag byte
            // it takes; LastIndex is already above zero, so the condition stays true. ToArray
            // forces this to happen before the next line skips the zero. For example, a two-byte
            // tag at index 10 leaves LastIndex at 12, then 13. Encoding.Default differs between
            // .NET Framework (the system ANSI code page) and .NET Core (UTF-8).
            BuildTag = System.Text.Encoding.Default.GetString(arr.Skip(LastIndex).TakeWhile((b) => BitConverter.ToString(new byte[] { b }) != "00" ? LastIndex++ > 0 : false).ToArray());
            LastIndex++;
            uCodeBuildType = arr[LastIndex];
            LastIndex++;
            uCodeBuildSubType = arr[LastIndex];
            LastIndex++;
            HwStep = arr[LastIndex];
            LastIndex++;
            HwType = BitConverter.ToInt16(arr, LastIndex);
            LastIndex += 2;
            RfIdflavor = arr[LastIndex];
            LastIndex++;
            RfIdDash = arr[LastIndex];
            LastIndex++;
            RfIdStep = arr[LastIndex];
            LastIndex++;
            RfIdType = BitConverter.ToInt16(arr, LastIndex);
            LastIndex += 2;
            LowerMacMajorVersion = BitConverter.ToInt32(arr, LastIndex);
            LastIndex += 4;
            LowerMacMinorVersion = BitConverter.ToInt32(arr, LastIndex);
            LastIndex += 4;
            UpperMacMajorVersion = BitConverter.ToInt32(arr, LastIndex);
            LastIndex += 4;
            UpperMacMinorVersion = BitConverter.ToInt32(arr, LastIndex);
        }
        

        internal byte BuildDay { get; }
        internal byte BuildMonth { get; }
        internal short BuildYear { get; }
        internal string BuildTag { get; }
        internal byte uCodeBuildType { get; }
        internal byte uCodeBuildSubType { get; }
        internal int HwStep { get; }
        internal int HwType { get; }
        internal int RfIdflavor { get; }
        internal int RfIdDash { get; }
        internal int RfIdStep { get; }
        internal int RfIdType { get; }
        internal int LowerMacMajorVersion { get; }
        internal int LowerMacMinorVersion { get; }
        internal int UpperMacMajorVersion { get; }
        internal int UpperMacMinorVersion { get; }
    }
}

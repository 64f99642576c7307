/*
 * Decodes the same identification layout as DumpDeviceContinuesSwInfo, exposed through public
 * properties, followed by two optional PHY flags. Reading is strictly sequential from LastIndex.
 * Every field after the zero-terminated build tag therefore has an offset that depends on the
 * tag's length.
 */
using Etw.Core.Api.WiFi.Data.FwData.General;
using Etw.Core.Api.WiFi.Data.FwData.General.Attributes;
using System;
using System.Linq;
using System.Text;
using Logger.Core;

namespace Etw.Core.Api.WiFi.Data.FwData.VersionFour.Software
{
    [EventType(11, 4)]
    public class DumpDeviceSwInfo : GenericInfo
    {
        internal DumpDeviceSwInfo(byte[] arr) : base(arr)
        {
            BuildDay = arr[LastIndex];
            LastIndex++;
            BuildMonth = arr[LastIndex];
            LastIndex++;
            BuildYear = BitConverter.ToInt16(arr, LastIndex);
            LastIndex += 2;
            // Each non-zero byte taken advances LastIndex inside the lambda, and the following
            // increment steps over the zero terminator. If there is no zero byte, the tag runs to
            // the end of the array and the next read throws.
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
            LastIndex += 4;
            // An array that ends right after the version fields leaves PhyJacket and PhyCdb false.
            if (arr.Length == LastIndex)
                return;
            // ToBoolean tests a single byte, so each flag sits in a 4-byte slot where only the
            // first byte counts. For example, 01 00 00 00 reads as true, while 00 01 00 00 reads
            // as false.
            PhyJacket = BitConverter.ToBoolean(arr, LastIndex);
            LastIndex += 4;
            PhyCdb = BitConverter.ToBoolean(arr, LastIndex);

        }

        public byte BuildDay { get; }
        public byte BuildMonth { get; }
        public short BuildYear { get; }
        public string BuildTag { get; }
        public byte uCodeBuildType { get; }
        public byte uCodeBuildSubType { get; }
        public int HwStep { get; }
        public int HwType { get; }
        public int RfIdflavor { get; }
        public int RfIdDash { get; }
        public int RfIdStep { get; }
        public int RfIdType { get; }
        public int LowerMacMajorVersion { get; }
        public int LowerMacMinorVersion { get; }
        public int UpperMacMajorVersion { get; }
        public int UpperMacMinorVersion { get; }
        public bool PhyJacket { get; }
        public bool PhyCdb { get; }
    }
}

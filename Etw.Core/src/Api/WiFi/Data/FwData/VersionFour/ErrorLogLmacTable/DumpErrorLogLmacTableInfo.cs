/*
 * Decodes an error-log table record. After the GenericInfo base constructor runs, nine consecutive
 * 32-bit integers are read from LastIndex in the platform's byte order. LastIndex advances by 4
 * after each value except the last. Subclasses tagged with other EventType values reuse this same
 * layout unchanged.
 */
using Etw.Core.Api.WiFi.Data.FwData.General;
using Etw.Core.Api.WiFi.Data.FwData.General.Attributes;
using System;
using Logger.Core;

namespace Etw.Core.Api.WiFi.Data.FwData.VersionFour.ErrorLogLmacTable
{
    [EventType(4, 4)]
    public class DumpErrorLogLmacTableInfo : GenericInfo
    {
        internal DumpErrorLogLmacTableInfo(byte[] arr) : base(arr)
        {
            // The record needs 36 bytes from the starting LastIndex. For example, starting at 20,
            // LastCommand sits at 52, so the array must hold at least 56 bytes or BitConverter
            // throws.
            LogValid = BitConverter.ToInt32(arr, LastIndex);
            LastIndex += 4;
            RtStatus = BitConverter.ToInt32(arr, LastIndex);
            LastIndex += 4;
            ILink1 = BitConverter.ToInt32(arr, LastIndex);
            LastIndex += 4;
            ILink2 = BitConverter.ToInt32(arr, LastIndex);
            LastIndex += 4;
            BLink1 = BitConverter.ToInt32(arr, LastIndex);
            LastIndex += 4;
            BLink2 = BitConverter.ToInt32(arr, LastIndex);
            LastIndex += 4;
            Data1 = BitConverter.ToInt32(arr, LastIndex);
            LastIndex += 4;
            Data2 = BitConverter.ToInt32(arr, LastIndex);
            LastIndex += 4;
            LastCommand = BitConverter.ToInt32(arr, LastIndex);
        }
        internal int LogValid { get; }

        public int RtStatus { get; }

        internal int ILink1 { get; }
        internal int ILink2 { get; }
        internal int BLink1 { get; }
        internal int BLink2 { get; }
        internal int Data1 { get; }
        internal int Data2 { get; }
        internal int LastCommand { get; }


    }
}

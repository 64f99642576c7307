/*
 * Decodes one host debug event as six consecutive unsigned 32-bit values read from LastIndex.
 * LastIndex advances by 4 after each value, so it ends 24 bytes past its start.
 */
using System;
using Etw.Core.Api.WiFi.Data.FwData.General;
using Etw.Core.Api.WiFi.Data.FwData.General.Attributes;
using Logger.Core;


namespace Etw.Core.Api.WiFi.Data.FwData.VersionFour.HostEvents
{
    [EventType(120, 4)]
    public class FwDebugHostEvent : GenericInfo
    {
        internal FwDebugHostEvent(byte[] arr) : base(arr)
        {
            EventId = BitConverter.ToUInt32(arr, LastIndex);
            LastIndex += 4;
            // SystemTime is kept as the raw 32-bit value and is not converted to a DateTime.
            SystemTime = BitConverter.ToUInt32(arr, LastIndex);
            LastIndex += 4;
            Data1 = BitConverter.ToUInt32(arr, LastIndex);
            LastIndex += 4;
            Data2 = BitConverter.ToUInt32(arr, LastIndex);
            LastIndex += 4;
            Data3 = BitConverter.ToUInt32(arr, LastIndex);
            LastIndex += 4;
            // Severity, like the other fields, is stored as read, with no range check.
            Severity = BitConverter.ToUInt32(arr, LastIndex);
            LastIndex += 4;
        }

        public uint EventId { get; }
        public uint SystemTime { get; }
        public uint Data1 { get; }
        public uint Data2 { get; }
        public uint Data3 { get; }
        public uint Severity { get; }
        
    }
}

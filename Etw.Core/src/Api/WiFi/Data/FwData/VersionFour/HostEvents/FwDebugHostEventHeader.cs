/*
 * Decodes a four-byte header tagged TriggerEventType 119, reading one byte per property in order
 * from LastIndex.
 */
using Etw.Core.Api.WiFi.Data.FwData.General;
using Etw.Core.Api.WiFi.Data.FwData.General.Attributes;
using Logger.Core;


namespace Etw.Core.Api.WiFi.Data.FwData.VersionFour.HostEvents
{
    [TriggerEventType(119, 4)]
    public class FwDebugHostEventHeader : GenericInfo
    {
        internal FwDebugHostEventHeader(byte[] arr) : base(arr)
        {
            // Post-increment reads each byte and then advances. The final read does not advance,
            // which leaves LastIndex on TotalNumOfEvents itself.
            IsUmacEvent =arr[LastIndex++];
            Context = arr[LastIndex++];
            EventsInBuffer = arr[LastIndex++];
            TotalNumOfEvents = arr[LastIndex];
        }

        public byte IsUmacEvent { get; }
        public byte Context { get; }
        public byte EventsInBuffer { get; }
        public byte TotalNumOfEvents { get; } 
    }
}

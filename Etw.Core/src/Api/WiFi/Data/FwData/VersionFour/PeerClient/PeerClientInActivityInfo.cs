/*
 * Decodes a peer-client inactivity trigger as two unsigned 32-bit values, TimeFromLastActivity
 * then AssocId. Both are read from LastIndex, which advances 4 bytes after each and ends 8 bytes
 * on.
 */
using Etw.Core.Api.WiFi.Data.FwData.General;
using Etw.Core.Api.WiFi.Data.FwData.General.Attributes;
using System;
using Logger.Core;

namespace Etw.Core.Api.WiFi.Data.FwData.VersionFour.PeerClient
{
    [TriggerEventType(106, 4)]
    public class PeerClientInActivityInfo : GenericInfo
    {
        internal PeerClientInActivityInfo(byte[] arr) : base(arr)
        {
            TimeFromLastActivity = BitConverter.ToUInt32(arr, LastIndex);
            LastIndex += 4;
            AssocId = BitConverter.ToUInt32(arr, LastIndex);
            LastIndex += 4;
        }

        internal uint TimeFromLastActivity { get; }
        internal uint AssocId { get; }
    }
}

/*
 * Decodes one unsigned 32-bit ClientId at LastIndex for TriggerEventType 110 with 4, without
 * advancing LastIndex afterwards.
 */
using Etw.Core.Api.WiFi.Data.FwData.General;
using Etw.Core.Api.WiFi.Data.FwData.General.Attributes;
using System;
using Logger.Core;

namespace Etw.Core.Api.WiFi.Data.FwData.VersionFour.Scan
{
    [TriggerEventType(110, 4)]
    public class ScanCompleteInfo : GenericInfo
    {
        internal ScanCompleteInfo(byte[] arr) : base(arr)
        {
            ClientId = BitConverter.ToUInt32(arr, this.LastIndex);
        }
        internal uint ClientId { get; }
    }
}

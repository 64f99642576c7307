/*
 * Decodes two consecutive unsigned 32-bit counters from LastIndex, advancing it by 4 after each;
 * P2PClientMissedBeaconsInfo reuses this layout.
 */
using Etw.Core.Api.WiFi.Data.FwData.General;
using Etw.Core.Api.WiFi.Data.FwData.General.Attributes;
using System;
using Logger.Core;

namespace Etw.Core.Api.WiFi.Data.FwData.VersionFour.MissedBeacons
{
    [TriggerEventType(107, 4)]
    public class BssMissedBeaconsInfo : GenericInfo
    {
        internal BssMissedBeaconsInfo(byte[] arr) : base(arr)
        {
            // The record needs 8 bytes from the starting LastIndex; a shorter array makes
            // BitConverter throw.
            this.ConsecMissedBcons = BitConverter.ToUInt32(arr, this.LastIndex);
            this.LastIndex += 4;
            this.ConsecMissedBconsSinceLastRxFromAP = BitConverter.ToUInt32(arr, this.LastIndex);
            this.LastIndex += 4;
        }

        internal uint ConsecMissedBcons { get; }
        internal uint ConsecMissedBconsSinceLastRxFromAP { get; }
    }
}

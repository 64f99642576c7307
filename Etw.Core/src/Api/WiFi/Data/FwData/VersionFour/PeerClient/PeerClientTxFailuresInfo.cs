/*
 * Decodes a peer-client Tx-failure trigger as AssocId followed by TxFailCounter, two unsigned
 * 32-bit values read from LastIndex. Here AssocId comes first, unlike PeerClientInActivityInfo,
 * where it is second.
 */
using Etw.Core.Api.WiFi.Data.FwData.General;
using Etw.Core.Api.WiFi.Data.FwData.General.Attributes;
using System;
using Logger.Core;

namespace Etw.Core.Api.WiFi.Data.FwData.VersionFour.PeerClient
{
    [TriggerEventType(105, 4)]
    public class PeerClientTxFailuresInfo : GenericInfo
    {
        internal PeerClientTxFailuresInfo(byte[] arr) : base(arr)
        {
            AssocId = BitConverter.ToUInt32(arr, LastIndex);
            LastIndex += 4;
            TxFailCounter = BitConverter.ToUInt32(arr, LastIndex);
            LastIndex += 4;
        }

        internal uint AssocId { get; }
        internal uint TxFailCounter { get; }


    }
}

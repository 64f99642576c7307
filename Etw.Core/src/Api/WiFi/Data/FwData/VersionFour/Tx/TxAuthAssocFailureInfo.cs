/*
 * Decodes an auth/assoc failure trigger as Reason followed by ReasonInfo, two unsigned 32-bit
 * values read from LastIndex. Each read advances LastIndex by 4, 8 bytes in all.
 */
using Etw.Core.Api.WiFi.Data.FwData.General;
using Etw.Core.Api.WiFi.Data.FwData.General.Attributes;
using System;
using Logger.Core;

namespace Etw.Core.Api.WiFi.Data.FwData.VersionFour.Tx
{
    [TriggerEventType(108, 4)]
    public class TxAuthAssocFailureInfo : GenericInfo
    {
        internal TxAuthAssocFailureInfo(byte[] arr) : base(arr)
        {
            Reason = BitConverter.ToUInt32(arr, LastIndex);
            LastIndex += 4;
            ReasonInfo = BitConverter.ToUInt32(arr, LastIndex);
            LastIndex += 4;
        }

        internal uint Reason { get; }
        internal uint ReasonInfo { get; }

    }
}

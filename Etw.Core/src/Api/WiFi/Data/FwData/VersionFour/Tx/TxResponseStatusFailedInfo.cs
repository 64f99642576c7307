/*
 * Decodes a failed Tx response as four unsigned 32-bit values read in order from LastIndex, 16
 * bytes in all. ToString labels the record by queue and sequence only.
 */
using Etw.Core.Api.WiFi.Data.FwData.General;
using Etw.Core.Api.WiFi.Data.FwData.General.Attributes;
using System;
using Logger.Core;

namespace Etw.Core.Api.WiFi.Data.FwData.VersionFour.Tx
{
    [TriggerEventType(102, 4)]
    public class TxResponseStatusFailedInfo : GenericInfo
    {
        internal TxResponseStatusFailedInfo(byte[] arr) : base(arr)
        {
            TfdIdx = BitConverter.ToUInt32(arr, LastIndex);
            LastIndex += 4;
            QueueIdx = BitConverter.ToUInt32(arr, LastIndex);
            LastIndex += 4;
            SeqCtrl = BitConverter.ToUInt32(arr, LastIndex);
            LastIndex += 4;
            TxStatus = BitConverter.ToUInt32(arr, LastIndex);
            LastIndex += 4;
        }

        internal uint TfdIdx { get; }

        internal uint QueueIdx { get; }

        internal uint SeqCtrl { get; }

        internal uint TxStatus { get; }

        /// <summary>
        /// Pads to at least two and four hex digits: QueueIdx 5 with SeqCtrl 0x1A0 gives
        /// "Q0x05_Seq0x01A0".
        /// </summary>
        public override string ToString() => $"Q0x{QueueIdx:X2}_Seq0x{SeqCtrl:X4}";

    }
}

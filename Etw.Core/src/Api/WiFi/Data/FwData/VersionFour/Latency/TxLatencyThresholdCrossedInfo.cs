/*
 * Decodes a Tx-latency trigger record of six unsigned 32-bit values read in order from LastIndex.
 * ToString then formats a short tag from two of those values.
 */
using Etw.Core.Api.WiFi.Data.FwData.General;
using Etw.Core.Api.WiFi.Data.FwData.General.Attributes;
using System;
using Logger.Core;

namespace Etw.Core.Api.WiFi.Data.FwData.VersionFour.Latency
{
    [TriggerEventType(101, 4)]
    public class TxLatencyThresholdCrossedInfo : GenericInfo
    {
        internal TxLatencyThresholdCrossedInfo(byte[] arr) : base(arr)
        {
            SeqNumFormated = BitConverter.ToUInt32(arr, LastIndex);
            LastIndex += 4;
            MaxPacketLatency = BitConverter.ToUInt32(arr, LastIndex);
            LastIndex += 4;
            TxOsToDriverLowpart = BitConverter.ToUInt32(arr, LastIndex);
            LastIndex += 4;
            TxDriverToUcodeLowpart = BitConverter.ToUInt32(arr, LastIndex);
            LastIndex += 4;
            TxCompleteUcodeToDriverLowpart = BitConverter.ToUInt32(arr, LastIndex);
            LastIndex += 4;
            TxCompleteDriverToOsLowpart = BitConverter.ToUInt32(arr, LastIndex);
            LastIndex += 4;
        }
        internal uint SeqNumFormated { get; }
        internal uint MaxPacketLatency { get; }
        internal uint TxOsToDriverLowpart { get; }
        internal uint TxDriverToUcodeLowpart { get; }
        internal uint TxCompleteUcodeToDriverLowpart { get; }
        internal uint TxCompleteDriverToOsLowpart { get; }
        
        public override string ToString()
        {
            // The latency is divided by 1000 and rounded with Math.Round's default banker's
            // rounding, so 2500 gives 2 and 3500 gives 4.
            uint latency = (uint)Math.Round((double)MaxPacketLatency / 1000);
            // The sequence is the top 16 bits and the queue is bits 8 to 12. For example,
            // SeqNumFormated 0x00351A07 with MaxPacketLatency 12600 yields "Q0x1A_Seq0x0035_13ms".
            uint seq = SeqNumFormated >> 16;
            uint queue = (SeqNumFormated & 0x1F00) >> 8;
            return $"Q0x{queue:X2}_Seq0x{seq:X4}_{latency}ms";
        }
    }
}

/*
 * Stores one direction's packet counters, both injected and observed, and turns them into a packet
 * error rate and four pass checks that IsPass combines. Add returns a new instance summing the
 * counters, and CRFStatistics fills them directly from the traffic generator response.
 */
using System;
using System.ComponentModel;

namespace CituInfra.Statistics.CRF
{
    public class CRFPacketsStatistics : CRFStatisticsBase
    {
        /// <summary>
        /// Requires an exact zero rate; with no traffic and no injected errors Per is also 0, so
        /// IsTxRxPacketsPass is needed alongside it in IsPass.
        /// </summary>
        public bool IsPerPass => Per == 0;
        /// <summary>
        /// Every injected payload error must be seen, no more and no fewer; ParseCrfStatistics sets
        /// these two counters only for CNVIO, so for BRI and RGI this compares 0 with 0.
        /// </summary>
        public bool IsPayloadErrorsPass => PayloadErrors == InjectedPayloadErrors;
        public bool IsNonCorrectableErrorsPass => NonCorrectableErrors == InjectedNonCorrectableErrors;
        public bool IsTxRxPacketsPass => TransmittedPackets != 0 && ReceivedPackets != 0;
        public override bool IsPass => IsPerPass && IsPayloadErrorsPass && IsNonCorrectableErrorsPass && IsTxRxPacketsPass;
        
        [DisplayName("PER")]
        public double Per
        {
            get
            {
                // Injected non-correctable errors count as extra expected events on top of the
                // transmitted packets.
                var denominator = TransmittedPackets + InjectedNonCorrectableErrors;
                // Lost packets plus the gap between injected and detected non-correctable errors;
                // with 4 injected and 5 detected the ulong difference wraps, the cast to long
                // turns it into -1, and Abs gives 1.
                var packetsDifferences = TransmittedPackets - ReceivedPackets + (ulong)Math.Abs((long)(InjectedNonCorrectableErrors - NonCorrectableErrors));
                // A zero denominator returns 0 instead of dividing.
                if (denominator == 0)
                {
                    return 0;
                }

                // For example, 100 sent, 98 received, 5 injected and 4 detected give (2 + 1) / 105
                // ≈ 0.0286.
                return packetsDifferences / (double)denominator;
            }
        }

        [DisplayName("correctableErrors")]
        public ulong CorrectableErrors { get; set; }

        [DisplayName("nonCorrectableErrors")]
        public ulong NonCorrectableErrors { get; set; }

        [DisplayName("transmittedPackets")]
        public ulong TransmittedPackets { get; set; }

        [DisplayName("receivedPackets")]
        public ulong ReceivedPackets { get; set; }

        [DisplayName("injectedCorrectableErrors")]
        public ulong InjectedCorrectableErrors { get; set; }

        [DisplayName("injectedNonCorrectableErrors")]
        public ulong InjectedNonCorrectableErrors { get; set; }

        [DisplayName("injectedPayloadErrors")]
        public ulong InjectedPayloadErrors { get; set; }

        [DisplayName("payloadErrors")]
        public ulong PayloadErrors { get; set; }
        /// <summary>
        /// Has no DisplayName and is not summed by Add, so a summed object has it at 0.
        /// </summary>
        public ulong PreviousReceivedPackets
        {
            get;
            set;
        }


        /// <summary>
        /// Sums every counter except PreviousReceivedPackets into a new object; the other operand
        /// is read through ToCrfPacketStatistics, so it must be a packets instance.
        /// </summary>
        protected override CRFStatisticsBase Add(CRFStatisticsBase directionStatistics)
        {
            var packetStatistics = directionStatistics.ToCrfPacketStatistics();
            return new CRFPacketsStatistics
            {
                PayloadErrors = PayloadErrors + packetStatistics.PayloadErrors,
                ReceivedPackets = ReceivedPackets + packetStatistics.ReceivedPackets,
                CorrectableErrors = CorrectableErrors + packetStatistics.CorrectableErrors,
                TransmittedPackets = TransmittedPackets + packetStatistics.TransmittedPackets,
                InjectedPayloadErrors = InjectedPayloadErrors + packetStatistics.InjectedPayloadErrors,
                NonCorrectableErrors = NonCorrectableErrors + packetStatistics.NonCorrectableErrors,
                InjectedCorrectableErrors = InjectedCorrectableErrors + packetStatistics.InjectedCorrectableErrors,
                InjectedNonCorrectableErrors = InjectedNonCorrectableErrors + packetStatistics.InjectedNonCorrectableErrors,
            };
        }
    }
}

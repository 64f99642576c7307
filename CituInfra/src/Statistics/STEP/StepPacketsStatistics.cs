/*
 * Computes a bit error rate for one STEP traffic type from a count of 16-BTU packets and a count
 * of error bits, and passes when the rate is below one in a billion.
 */
using System.ComponentModel;

namespace CituInfra.Statistics.STEP
{
    public class StepPacketsStatistics : StepStatisticsBase
    {
        private const ulong NUMBER_OF_BTUS_IN_PACKET = 16;
        private const ulong NUMBER_OF_BITS_IN_BTU = 64;

        public bool IsBerPass => Ber < 0.000000001;
        public override bool IsPass => IsBerPass;

        [DisplayName("BER")]
        public double Ber
        {
            get
            {
                // ErrorBits is unsigned, so this only catches 0, which returns 0 before any
                // division.
                if (ErrorBits <= 0)
                    return 0;
                // Each packet holds 16 × 64 = 1024 bits, so 1 error bit over 1000 packets gives 1
                // / 1,024,000 ≈ 9.8e-7, far above the 1e-9 limit; error bits with zero packets
                // divide by 0.0 and give positive infinity, so the check fails.
                return ErrorBits / (double)(NumberOf16BtuPackets * NUMBER_OF_BTUS_IN_PACKET * NUMBER_OF_BITS_IN_BTU);
            }
        }

        [DisplayName("numberOf16BtuPackets")]
        public ulong NumberOf16BtuPackets { get; set; }

        [DisplayName("errorBits")]
        public ulong ErrorBits { get; set; }
        /// <summary>
        /// Returns a new object with both counters summed; the other operand must be a
        /// StepPacketsStatistics or the cast throws.
        /// </summary>
        protected override StepStatisticsBase Add(StepStatisticsBase directionStatistics)
        {
            var directionPacketStatistics = directionStatistics.ToStepPacketStatistics();

            return new StepPacketsStatistics
            {
                NumberOf16BtuPackets = NumberOf16BtuPackets + directionPacketStatistics.NumberOf16BtuPackets,
                ErrorBits = ErrorBits + directionPacketStatistics.ErrorBits
            };
        }
    }
}

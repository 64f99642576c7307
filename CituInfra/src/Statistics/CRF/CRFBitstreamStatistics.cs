/*
 * Stores one direction's bitstream counters and derives a bit error rate from them. Add returns a
 * fresh instance holding the summed counters. CRFStatistics fills these counters field by field
 * from the CNVIO bitstream response.
 */
using System.ComponentModel;

namespace CituInfra.Statistics.CRF
{
    public class CRFBitstreamStatistics : CRFStatisticsBase
    {
        [DisplayName("BER")]
        public double Ber
        {
            get
            {
                // Errors are added to received bits to form the total, so 990 received bits with
                // 10 errors give 10 / 1000 = 0.01.
                var denominator = ReceivedBits + NumberOfErrors;
                // With no bits and no errors the rate reads 0 instead of the NaN that 0 / 0.0
                // would give.
                if (denominator == 0)
                {
                    return 0;
                }

                // Casting the denominator makes this a floating-point division; plain ulong
                // division would truncate any rate below 1 to 0.
                return NumberOfErrors / (double)denominator;
            }
        }

        [DisplayName("transmittedBursts")]
        public ulong TransmittedBursts { get; set; }

        [DisplayName("receivedBits")]
        public ulong ReceivedBits { get; set; }

        [DisplayName("injectedErrors")]
        public ulong InjectedErrors { get; set; }

        [DisplayName("numberOfErrors")]
        public ulong NumberOfErrors { get; set; }
        /// <summary>
        /// Reads the other operand through ToCrfBitStreamStatistics, so it expects a bitstream
        /// instance, and builds a new object rather than changing this one.
        /// </summary>
        protected override CRFStatisticsBase Add(CRFStatisticsBase directionStatistics)
        {
            var bitStreamStatistics = directionStatistics.ToCrfBitStreamStatistics();
            return new CRFBitstreamStatistics
            {
                ReceivedBits = ReceivedBits + bitStreamStatistics.ReceivedBits,
                InjectedErrors = InjectedErrors + bitStreamStatistics.InjectedErrors,
                NumberOfErrors = NumberOfErrors + bitStreamStatistics.NumberOfErrors,
                TransmittedBursts = TransmittedBursts + bitStreamStatistics.TransmittedBursts
            };
        }
    }
}

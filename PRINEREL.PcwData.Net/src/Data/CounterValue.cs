/*
 * Pairs a counter's description with one raw reading and its timestamp.
 */
namespace PRINEREL.PcwData.Net.Data
{
    public class CounterValue
    {
        /// <summary>
        /// Counter starts as an empty CounterData, so it is non-null unless set to null.
        /// </summary>
        public CounterValue()
            => this.Counter = new CounterData();

        public CounterData Counter { get; set; }

        public long RawValue { get; set; }

        public long Timestamp { get; set; }
    }
}

/*
 * Holds one bus's CRF test settings: its BusConfig mode, the injected error counts, and a flag
 * derived from the mode.
 */
using CituInfra.Enums;

namespace CituInfra.Configurations.CRF
{
    public class BusCrfConfigurations
    {
        public BusConfig BusConfig { get; set; }
        public uint CorrectableErrors { get; set; }
        public uint NonCorrectableErrors { get; set; }
        public uint PayloadErrors { get; set; }
        public uint BitStreamoutErrors { get; set; }
        /// <summary>
        /// True for any of the three bitstream modes, whatever the direction.
        /// </summary>
        public bool IsBitStream => BusConfig.Equals(BusConfig.Bitstream_CrfToMac) ||
                                   BusConfig.Equals(BusConfig.Bitstream_MacToCrf) ||
                                   BusConfig.Equals(BusConfig.Bitstream_BothDirections);

    }
}

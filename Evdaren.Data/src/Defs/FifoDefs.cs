using System.Collections.Generic;

namespace Evdaren.Data.Defs
{
    /// <summary>
    /// FIFO numbering and the names used in the text listings. LMAC Rx FIFOs are numbered from 0;
    /// UMAC Rx FIFOs from 1, with UmacRxFiFoBit set.
    /// </summary>
    public static class FifoDefs
    {
        public const uint UmacRxFiFoBit = 0x100;

        public const string NoFifoNameFound = "NoFifoNameFound";

        public static readonly Dictionary<uint, string> RxFifoNames = new Dictionary<uint, string>
        {
            { 0, "RxFifo=Lmac1" },
            { 1, "RxFifo=Lmac2" },
            { UmacRxFiFoBit | 1, "RxFifo=Umac1" },
            { UmacRxFiFoBit | 2, "RxFifo=Umac2" }
        };

        public static readonly Dictionary<uint, string> RxFifoFileNames = new Dictionary<uint, string>
        {
            { 0, "rxf_lmac1" },
            { 1, "rxf_lmac2" },
            { UmacRxFiFoBit | 1, "rxf_umac1" },
            { UmacRxFiFoBit | 2, "rxf_umac2" }
        };

        /// <summary>
        /// Names by register address; no fixed addresses are known, so registers are named by
        /// FifoRegisterNamesMap.
        /// </summary>
        public static readonly Dictionary<uint, string> FifoRegisterAddressesToNamesMap = new Dictionary<uint, string>();

        /// <summary>
        /// Names of the pointer registers that the FIFO configuration regions report.
        /// </summary>
        public static readonly Dictionary<string, string> FifoRegisterNamesMap = new Dictionary<string, string>
        {
            { "WrPtr", "wrPtr" },
            { "HBusWrPtr", "hbusWrPtr" },
            { "RdPtr", "rdPtr" },
            { "FencePtr", "fencePtr" }
        };
    }
}

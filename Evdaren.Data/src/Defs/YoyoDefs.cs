namespace Evdaren.Data.Defs
{
    /// <summary>
    /// Constants of the dump file. The magic numbers open a file (the writer writes them, the
    /// detector compares them); their values are this library's own choice.
    /// </summary>
    public static class YoyoDefs
    {
        public const int WifiYoyoMagicNumber = 0x57594F59; // "YOYW"
        public const int BtYoyoMagicNumber = 0x42594F59;   // "YOYB"
        public const int MfuartYoyoMagicNumber = 0x4D594F59; // "YOYM"

        /// <summary>
        /// The software info stores the hardware type and the two physical flags in one field.
        /// </summary>
        public const int PhyJacketBitPosition = 30;
        public const int PhyJacketBitMask = 1 << PhyJacketBitPosition;
        public const int PhyCdbBitPosition = 29;
        public const int PhyCdbBitMask = 1 << PhyCdbBitPosition;
        public const int HwTypeBitMask = ~(PhyJacketBitMask | PhyCdbBitMask);
    }
}

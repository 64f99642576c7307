namespace Evdaren.Data.DbgBuffer
{
    /// <summary>
    /// Number of DBGC interfaces per device family; it fixes the length of the interface and DRAM
    /// pointer tables of the debug buffer configuration (struct versions up to 10, 11 to 100, above 100).
    /// </summary>
    public static class DbgBufferDefs
    {
        public const int QuasarDbgcNum = 4;
        public const int SolarMagnetarDbgcNum = 5;
        public const int BlazarDbgcNum = 6;
    }
}

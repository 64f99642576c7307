namespace WiFi.Core.Imp.Service.Memory.Data
{
    using System;

    /// <summary>
    /// Memory commands api defines
    /// </summary>
    internal static class MemoryCommandsApiDefines
    {
        /// <summary>
        /// Debug Memory Access Read Type val
        /// </summary>
        internal const UInt32 DebugMemAccessTypeRead = 0x0;

        /// <summary>
        /// Debug Memory Access Write Type val
        /// </summary>
        internal const UInt32 DebugMemAccessTypeWrite = 0x1;

        /// <summary>
        /// Debug Memory Access Max Size in dWords
        /// </summary>
        internal const UInt32 DebugMemAccessMaxSizeDwApiDVer1 = 80U / 0x4U;

        /// <summary>
        /// Debug Memory Access Max Size in bytes
        /// </summary>
        internal const UInt32 DebugMemAccessMaxSizeByteApiDVer1 = 80U;
    }
}

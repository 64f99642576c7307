namespace WiFi.Core.Imp.Service.Data
{
    using System;

    /// <summary>
    /// Access definitions
    /// </summary>
    internal static class HostAccessDefs
    {
        /// <summary>
        /// Command that obtains or sets host
        /// Direct Register Access Type
        /// </summary>
        internal const UInt32 DirectRegisterOidNumber = 0xFF400001;

        /// <summary>
        /// Command that obtains or sets host
        /// Indirect Register Access Type
        /// </summary>
        internal const UInt32 IndirectOidNumber = 0xFF400002;
    }
}

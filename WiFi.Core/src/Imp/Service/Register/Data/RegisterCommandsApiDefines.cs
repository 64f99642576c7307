namespace WiFi.Core.Imp.Service.Register.Data
{
    using System;

    /// <summary>
    /// Register commands api defines
    /// </summary>
    internal static class RegisterCommandsApiDefines
    {
        /// <summary>
        /// Debug register Read access is 0
        /// </summary>
        internal const UInt32 DebugRegisterAccessTypeRead = 0x0;

        /// <summary>
        /// Debug Register Write access is 1
        /// </summary>
        internal const UInt32 DebugRegisterAccessTypeWrite = 0x1;
    }
}

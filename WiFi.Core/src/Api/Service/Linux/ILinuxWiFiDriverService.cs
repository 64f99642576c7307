using System;

namespace WiFi.Core.Api.Service.Linux
{
    /// <summary>
    /// Controls the Linux driver: enabling, presets, dumps and TLVs.
    /// </summary>
    public interface ILinuxWiFiDriverService : IDisposable
    {
        /// <summary>
        ///     Enable wifi driver
        /// </summary>
        /// <returns></returns>
        bool Enable();

        /// <summary>
        ///     Disable wifi driver
        /// </summary>
        /// <returns></returns>
        bool Disable();

        /// <summary>
        ///     Get current preset of wifi card
        /// </summary>
        /// <returns></returns>
        string GetCurrentPreset();

        /// <summary>
        ///     Set new preset
        /// </summary>
        /// <param name="presetID"></param>
        /// <returns></returns>
        bool SetPreset(string presetID);

        /// <summary>
        ///     Dump Logs
        /// </summary>
        /// <returns></returns>
        string Dump();

        /// <summary>
        /// Returns the raw TLV bytes from the driver.
        /// </summary>
        byte[] GetTlvs();
    }
}

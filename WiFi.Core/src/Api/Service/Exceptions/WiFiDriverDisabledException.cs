namespace WiFi.Core.Api.Service.Exceptions
{
    using System;

    /// <inheritdoc />
    /// <summary>
    /// An exception that is thrown when the WiFi interface is disabled
    /// </summary>
    public class WiFiDriverDisabledException : Exception
    {
        /// <inheritdoc />
        public WiFiDriverDisabledException() : base("WiFi Driver is disabled") { }
    }
}

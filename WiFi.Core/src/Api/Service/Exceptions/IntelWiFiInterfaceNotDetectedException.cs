/*
 * Exception raised when no Intel WiFi interface is found; its message lists the detected interface
 * names joined by commas, e.g. "Detected Interfaces are: eth0,wlan0."
 */
namespace WiFi.Core.Api.Service.Exceptions
{
    using System;
    using System.Collections.Generic;

    public class IntelWiFiInterfaceNotDetectedException : Exception
    {

        public IntelWiFiInterfaceNotDetectedException(IEnumerable<string> detectedInterfaces) : base(GetErrorMessage(detectedInterfaces)) { }

        private static string GetErrorMessage(IEnumerable<string> detectedInterfaces)
        {
            return "Could not detect Intel WiFi Interfaces," + $" Detected Interfaces are: {string.Join(",", detectedInterfaces)}.";
        }
    }
}

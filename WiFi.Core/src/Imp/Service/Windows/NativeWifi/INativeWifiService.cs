namespace WiFi.Core.Imp.Service.Windows.NativeWifi
{
    using System;
    using WiFi.Core.Api.Service.Windows.Data;
    using WiFi.Core.Imp.Service.Windows.NativeWifi.Native;

    /// <summary>
    /// Native Wifi Service 
    /// </summary>
    internal interface INativeWifiService : IDisposable
    {
        /// <summary>
        /// Obtains Inetrface Id
        /// </summary>
        /// <returns></returns>
        Guid GetInterfaceId();

        /// <summary>
        /// Obtains interface description
        /// </summary>
        /// <returns></returns>
        string GetInterfaceDescription();

        /// <summary>
        /// Sends native windows wifi Oid command
        /// </summary>
        /// <param name="command"><see cref="WiFiDriverOidCommand"/></param>
        /// <returns></returns>
        WiFiDriverArrayValueTypeDataResponse<byte> SendOid(ref WiFiDriverOidCommand command);
    }
}

/*
 * Declares registry access for the WiFi device chosen by index, with setters overloaded for uint,
 * string and ulong values.
 */
namespace WiFi.Core.Imp.Service.Windows.Registry
{
    using WiFi.Core.Api.Service.Windows.Data;
    using WiFi.Core.Imp.Service.Windows.Registry.Data;

    /// <summary>
    /// Service to interact with the operating system
    /// </summary>
    internal interface IWifiRegistryService 
    {
        bool SetRegKey(int wifiDeviceIndex, string regKeyName, uint regKeyValue);
        bool SetRegKey(int wifiDeviceIndex, string regKeyName, string regKeyValue);
        bool SetRegKey(int wifiDeviceIndex, string regKeyName, ulong regKeyValue);
        /// <summary>
        /// The value comes back as object, so callers must cast it to the stored type.
        /// </summary>
        object GetRegKey(int wifiDeviceIndex, string regKeyName);
    }
}

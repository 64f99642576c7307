namespace WiFi.Core.Imp.Service.Windows.Registry
{
    using Microsoft.Win32;
    using WiFi.Core.Imp.Service.Windows.Registry.Data;

    /// <summary>
    /// Reads and writes values of the adapter's driver key under HKLM. An adapter key that does
    /// not exist reads as null and is not written.
    /// </summary>
    internal sealed class WifiRegistryService : IWifiRegistryService
    {
        public bool SetRegKey(int wifiDeviceIndex, string regKeyName, uint regKeyValue)
        {
            return SetValue(wifiDeviceIndex, regKeyName, unchecked((int)regKeyValue), RegistryValueKind.DWord);
        }

        public bool SetRegKey(int wifiDeviceIndex, string regKeyName, string regKeyValue)
        {
            return SetValue(wifiDeviceIndex, regKeyName, regKeyValue, RegistryValueKind.String);
        }

        public bool SetRegKey(int wifiDeviceIndex, string regKeyName, ulong regKeyValue)
        {
            return SetValue(wifiDeviceIndex, regKeyName, unchecked((long)regKeyValue), RegistryValueKind.QWord);
        }

        public object GetRegKey(int wifiDeviceIndex, string regKeyName)
        {
            using (var adapterKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(WifiRegistryDefs.GetAdapterKey(wifiDeviceIndex)))
            {
                return adapterKey?.GetValue(regKeyName);
            }
        }

        private static bool SetValue(int wifiDeviceIndex, string regKeyName, object value, RegistryValueKind valueKind)
        {
            using (var adapterKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(WifiRegistryDefs.GetAdapterKey(wifiDeviceIndex), true))
            {
                if (adapterKey == null)
                {
                    return false;
                }

                adapterKey.SetValue(regKeyName, value, valueKind);
                return true;
            }
        }
    }
}

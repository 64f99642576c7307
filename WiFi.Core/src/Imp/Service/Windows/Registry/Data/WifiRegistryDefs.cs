namespace WiFi.Core.Imp.Service.Windows.Registry.Data
{
    /// <summary>
    /// Where the adapter's driver settings sit in the registry.
    /// </summary>
    internal static class WifiRegistryDefs
    {
        /// <summary>
        /// Class key of the network adapters; each adapter has a four-digit subkey named after its
        /// WMI index, e.g. 0012.
        /// </summary>
        internal const string NetworkAdapterClassKey = @"SYSTEM\CurrentControlSet\Control\Class\{4d36e972-e325-11ce-bfc1-08002be10318}";

        /// <summary>
        /// DWORD the driver reads at start; 1 enables its debug OID handlers.
        /// </summary>
        internal const string DebugOidHandlersValueName = "DebugOidHandlersEnabled";

        internal static string GetAdapterKey(int wifiDeviceIndex) => $@"{NetworkAdapterClassKey}\{wifiDeviceIndex:D4}";
    }
}

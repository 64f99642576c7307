namespace WiFi.Core.Imp.Service.Windows.NativeWifi.Native
{
    /// <summary>
    /// Kind of OID request, carried in the command id of both command headers: 1 asks the driver
    /// for a value, 2 applies a value, 3 runs a driver method.
    /// </summary>
    internal enum WiFiDriverOidMethod : ushort
    {
        Query = 1,
        Set = 2,
        Method = 3
    }
}

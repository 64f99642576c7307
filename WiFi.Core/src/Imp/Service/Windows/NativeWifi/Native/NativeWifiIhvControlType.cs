/*
 * Values for the ihvType argument of WlanIhvControl, implicitly numbered 0 and 1.
 */
namespace WiFi.Core.Imp.Service.Windows.NativeWifi.Native
{
    internal enum NativeWifiIhvControlType
    {
        EWlanIhvControlTypeService,

        EWlanIhvControlTypeDriver
    }
}

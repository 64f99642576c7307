namespace WiFi.Core.Imp.Service.Windows.NativeWifi.Native
{
    using System;

    /// <summary>
    /// Native Wifi List Info Header
    /// </summary>
    internal readonly struct NativeWifiInterfaceInfoListHeader
    {
        /// <summary>
        /// Number of items following the header.
        /// </summary>
        internal readonly UInt32 NumberOfItems;

        /// <summary>
        /// Index of the current item.  Note that if NumberOfItems == 0, dwIndex is undefined.
        /// </summary>
        internal readonly UInt32 Index;
    }
}

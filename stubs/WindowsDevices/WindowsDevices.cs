// Stand-in for the WinRT Bluetooth device enumeration (Windows.Devices.Enumeration and
// Windows.Devices.Bluetooth), which only Windows has. Only the members 020 calls are here. A selector
// names the devices asked for; this machine has no Bluetooth radio that Windows enumerates, so every
// query finds no device.
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;

namespace Windows.Devices.Bluetooth
{
    public enum BluetoothConnectionStatus
    {
        Disconnected = 0,
        Connected = 1,
    }

    public static class BluetoothDevice
    {
        public static string GetDeviceSelectorFromConnectionStatus(BluetoothConnectionStatus connectionStatus) =>
            $"Bluetooth:ConnectionStatus={connectionStatus}";

        public static string GetDeviceSelectorFromPairingState(bool pairingState) =>
            $"Bluetooth:IsPaired={pairingState}";
    }

    public static class BluetoothLEDevice
    {
        public static string GetDeviceSelectorFromConnectionStatus(BluetoothConnectionStatus connectionStatus) =>
            $"BluetoothLE:ConnectionStatus={connectionStatus}";

        public static string GetDeviceSelectorFromPairingState(bool pairingState) =>
            $"BluetoothLE:IsPaired={pairingState}";
    }
}

namespace Windows.Devices.Enumeration
{
    public sealed class DeviceInformation
    {
        /// <summary>
        /// Windows gives ids like "Bluetooth#Bluetooth00:11:22:33:44:55-aa:bb:cc:dd:ee:ff".
        /// </summary>
        public string Id { get; internal set; }

        public string Name { get; internal set; }

        public static Task<DeviceInformationCollection> FindAllAsync(string aqsFilter) =>
            Task.FromResult(new DeviceInformationCollection(new List<DeviceInformation>()));
    }

    public sealed class DeviceInformationCollection : ReadOnlyCollection<DeviceInformation>
    {
        internal DeviceInformationCollection(IList<DeviceInformation> devices) : base(devices)
        {
        }
    }
}

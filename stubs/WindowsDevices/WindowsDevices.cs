// Stand-in for the WinRT Bluetooth device enumeration (Windows.Devices.Enumeration and
// Windows.Devices.Bluetooth), which only Windows has. Only the members 020 calls are here. A selector
// names the kind and the connection status or pairing state asked for; the devices are those of a
// file the tester writes, $WINDOWS_DEVICES_FILE, else ./windows-devices.txt, one device a line:
//   <Bluetooth|BluetoothLE> <connected|disconnected> <paired|unpaired> <Id> <Name...>
// No file means no device.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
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

        public static Task<DeviceInformationCollection> FindAllAsync(string aqsFilter)
        {
            string path = Environment.GetEnvironmentVariable("WINDOWS_DEVICES_FILE");
            if (string.IsNullOrEmpty(path)) path = "windows-devices.txt";
            var devices = new List<DeviceInformation>();
            foreach (string line in File.Exists(path) ? File.ReadAllLines(path) : new string[0])
            {
                string[] f = line.Split(' ', 5, StringSplitOptions.RemoveEmptyEntries);
                // A device matches the selector of its kind with its own connection status or pairing state.
                if (f.Length == 5 && (aqsFilter == $"{f[0]}:ConnectionStatus={(f[1] == "connected" ? "Connected" : "Disconnected")}"
                    || aqsFilter == $"{f[0]}:IsPaired={f[2] == "paired"}"))
                    devices.Add(new DeviceInformation { Id = f[3], Name = f[4] });
            }
            return Task.FromResult(new DeviceInformationCollection(devices));
        }
    }

    public sealed class DeviceInformationCollection : ReadOnlyCollection<DeviceInformation>
    {
        internal DeviceInformationCollection(IList<DeviceInformation> devices) : base(devices)
        {
        }
    }
}

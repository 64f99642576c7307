/*
 * Declares what controllers need from a device: connect and disconnect, connection state for each
 * radio, driver reset, hardware identification, and version and address queries for each radio.
 */
using OEMToolsCore.Enums;
using OEMToolsCore.Modules;

namespace OEMToolsCore.Device.Handlers
{
    public interface IDeviceHandler
    {
        /// <summary>
        /// Starting target address for DeviceHandler until SetRemoteIP replaces it.
        /// </summary>
        protected const string DEFAULT_DUT_ADDRESS = "localhost";

        public bool IsWifiConnected { get; }
        public bool IsBluetoothConnected { get; }

        void Connect(bool noTxCalibrations = false, bool notLoadingFWOperationalImage = true);
        void Disconnect(bool StopXvtMode = true);
        bool IsConnected();
        void ResetDriver();

        HwType GetHwType();
        string GetMacAddress();
        HwRevision GetHwRevision();
        DeviceInfo GetDeviceInfo();

        string GetWifiFwVersion();
        string GetWifiDriverVersion();
        string GetWifiUSCVersion();
        string GetOemVersion();
        string GetMacAddressWFPM();

        string GetBluetoothFwVersion();
        string GetBluetoothUscVersion();
        string GetBluetoothFwPatchNumber();
        string GetBluetoothBDAddress();
    }
}

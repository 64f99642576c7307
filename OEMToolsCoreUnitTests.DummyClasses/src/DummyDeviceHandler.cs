using System.Collections.Generic;
using OEMToolsCore.Device.Handlers;
using OEMToolsCore.Device;
using OEMToolsCore.Modules;
using OEMToolsCore.Logger;
using OEMToolsCore.Messages;
using OEMToolsCore.Enums;


namespace OEMToolsCoreUnitTests.DummyClasses
{
    public class DummyDeviceHandler : IDeviceHandler
    {
        /// <summary>
        /// This property and the next are get-only with no initializer or setter, so both always
        /// read false.
        /// </summary>
        public bool IsWifiConnected { get; }
        public bool IsBluetoothConnected { get; }
        /// <summary>
        /// Calls are recorded first in, first out, so dequeuing gives them back in the order they
        /// were made. This class never clears the queue, so a reused instance still holds earlier
        /// calls.
        /// </summary>
        public Queue<string> MethodNames { get; private set; } = new();

        /// <summary>
        /// Both Connect overloads record the same name "Connect", so the queue cannot show which
        /// overload ran.
        /// </summary>
        public void Connect(string dutAddress = "", bool noTxCalibrations = false, bool notLoadingFWOperationalImage = true)
        {
            MethodNames.Enqueue("Connect");
        }
        public void DisableActivePark()
        {
            MethodNames.Enqueue("DisableActivePark");
        }
        public void Disconnect(bool StopXvtMode = true)
        {
            MethodNames.Enqueue("Disconnect");
        }
        public DeviceInfo GetDeviceInfo()
        {
            MethodNames.Enqueue("GetDeviceInfo");
            // Returns the type's default value, not a filled-in DeviceInfo.
            return default(DeviceInfo);
        }

        public HwRevision GetHwRevision()
        {
            MethodNames.Enqueue("GetHwRevision");
            // These fixed IDs, 66 and 273, give any code that branches on MacIdType and RfIdType
            // the same revision on every call.
            return new HwRevision
            {
                MacIdType = 66,
                RfIdType = 273
            };
        }

        public HwType GetHwType()
        {
            MethodNames.Enqueue("GetHwType");
            return HwType.MERCURY;
        }

        public string GetMacAddress()
        {
            MethodNames.Enqueue("GetMacAddress");
            // This getter and the other string getters return string.Empty, so a test can assert
            // only that they were called, not a real value.
            return string.Empty;
        }

        public bool IsConnected()
        {
            MethodNames.Enqueue("IsConnected");
            // Always reports a connection, even if Connect was never called, so callers'
            // connection checks pass.
            return true;
        }

        public void ResetDriver()
        {
            MethodNames.Enqueue("ResetDriver");
        }

        public void Connect(bool noTxCalibrations = false, bool notLoadingFWOperationalImage = true)
        {
            MethodNames.Enqueue("Connect");
        }

        public string GetWifiFwVersion()
        {
            MethodNames.Enqueue("GetWifiFwVersion");
            return string.Empty;
        }

        public string GetWifiDriverVersion()
        {
            MethodNames.Enqueue("GetWifiDriverVersion");
            return string.Empty;
        }

        public string GetWifiUSCVersion()
        {
            MethodNames.Enqueue("GetWifiUSCVersion");
            return string.Empty;
        }
        public string GetOemVersion()
        {
            MethodNames.Enqueue("GetOemVersion");
            return string.Empty;
        }
        public string GetMacAddressWFPM()
        {
            MethodNames.Enqueue("GetMacAddressWFPM");
            return string.Empty;
        }
        public string GetBluetoothFwVersion()
        {
            MethodNames.Enqueue("GetBluetoothFwVersion");
            return string.Empty;
        }
        public string GetBluetoothUscVersion()
        {
            MethodNames.Enqueue("GetBluetoothUscVersion");
            return string.Empty;
        }
        public string GetBluetoothFwPatchNumber()
        {
            MethodNames.Enqueue("GetBluetoothFwPatchNumber");
            return string.Empty;
        }
        public string GetBluetoothBDAddress()
        {
            MethodNames.Enqueue("GetBluetoothBDAddress");
            return string.Empty;
        }
    }
}

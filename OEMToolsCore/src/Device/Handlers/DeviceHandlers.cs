/*
 * Drives a device through three command wrappers: Wi-Fi, Bluetooth and NVM. Connect sets the
 * target address and optionally checks driver USC compatibility. It then settles the hardware type
 * from Wi-Fi, or else from Bluetooth detection, passes that type to Wi-Fi and NVM setup, connects
 * Wi-Fi then Bluetooth, and loads the NVM component last. The version, address and info getters
 * pass straight through to the wrappers, and the Wi-Fi wrapper's log callbacks go to the injected
 * logger.
 */
using OEMToolsCore.Enums;
using OEMToolsCore.Exceptions;
using OEMToolsCore.Logger;
using OEMToolsCore.Modules;
using System;
using XvtCommandsDotNetWrapper.BtCommands;
using XvtCommandsDotNetWrapper.NvmCommands;
using XvtCommandsDotNetWrapper.WifiCommands;
using XvtMacType = XvtCommandsDotNetWrapper.Enums.MacType;

namespace OEMToolsCore.Device.Handlers
{
    public class FwErrorException : Exception
    {
        public FwErrorException(string msg) : base(msg) { }
    }

    public abstract class DeviceHandler : IDeviceHandler
    {
        protected readonly BtCommands mBtCommands;
        protected readonly NvmCommands mNvmCommands;
        protected readonly WifiCommands mWifiCommands;
        protected readonly ILogger mLogger;

        /// <summary>
        /// Both properties query the wrappers on every read; nothing is cached.
        /// </summary>
        public bool IsWifiConnected => mWifiCommands.IsConnected();
        public bool IsBluetoothConnected => mBtCommands.IsConnected();

        /// <summary>
        /// Target address for Connect. It starts as the interface's default and changes only
        /// through SetRemoteIP.
        /// </summary>
        private string _dutAddress = IDeviceHandler.DEFAULT_DUT_ADDRESS;

        protected DeviceHandler(ILogger logger)
        {
            mLogger = logger;
            // Only the Wi-Fi wrapper is given the logging callbacks.
            mWifiCommands = new WifiCommands(DeviceCommandsLoggingMethod, FwLog);
            mBtCommands = new BtCommands();
            mNvmCommands = new NvmCommands();
        }

        public void SetRemoteIP(string dutAddress)
        {
            // IsConnected needs both radios up, so the address can still be changed while only one
            // radio is connected.
            if (IsConnected())
                throw new UnableToSetRemoteIpException();

            _dutAddress = dutAddress;
        }

        public void Connect(bool noTxCalibrations = false, bool notLoadingFWOperationalImage = true)
        {
            mWifiCommands.SetDeviceId(_dutAddress);
            var xUscSkipNeeded = String.Empty;
            try
            {
                // Setting SKIP_DRIVER_USC_COMP to true in any letter case skips the compatibility
                // check; when it is unset or holds any other value, the check runs.
                xUscSkipNeeded = Environment.GetEnvironmentVariable("SKIP_DRIVER_USC_COMP");
            }
            catch(Exception xException)
            {
                mLogger?.Log(LogLevel.Warning, xException.Message);
            }
            if (String.IsNullOrEmpty(xUscSkipNeeded) || !xUscSkipNeeded.ToLower().Equals("true"))
            {
                mWifiCommands.CheckDriverUscCompatibility(_dutAddress);
            }

            // The Wi-Fi side is asked for the hardware type first. isWifiDetected is true when that
            // answer is not Unknown, and only then is Bluetooth detection skipped.
            var hwType = GetHwType();
            var isWifiDetected = hwType != HwType.Unknown;
            // Bluetooth detection failures are only logged. A failure before the type is read
            // leaves hwType Unknown, and the connection still goes on with that value.
            if (!isWifiDetected)
            {
                try
                {
                    mBtCommands.DetectHWType(_dutAddress);
                    hwType = (HwType)mBtCommands.GetHWType();
                    mBtCommands.Connect(_dutAddress, (int)hwType);
                }
                catch
                {
                    mLogger?.Log(LogLevel.Warning, "Bluetooth is not connected!");
                }
            }

            // Wi-Fi and NVM commands are set up for the final hwType before the Wi-Fi connection.
            // isWifiDetected tells NVM init whether Wi-Fi supplied that type.
            mWifiCommands.SetWifiBtCommands((int)hwType);
            mNvmCommands.SetNvmCommands((int)hwType);
            mNvmCommands.Init((int)hwType, IsBluetoothConnected, isWifiDetected, string.Empty);

            mWifiCommands.ConnectRemoteWifi(_dutAddress,noTxCalibrations, notLoadingFWOperationalImage);
            // When Wi-Fi detected the hardware, Bluetooth was not tried above, so this is its
            // first attempt; on the other path this retries a failed Bluetooth connect.
            if (!IsBluetoothConnected)
            {
                try
                {
                    mBtCommands.Connect(_dutAddress, (int)hwType);
                }
                catch
                {
                    mLogger?.Log(LogLevel.Warning, "Bluetooth is not connected!");
                }
            }
            mNvmCommands.LoadNvmComponent((int)hwType);
        }

        public HwType GetHwType() => (HwType)mWifiCommands.GetHwType();
        public string GetWifiFwVersion() => mWifiCommands.GetFwVersion();
        public string GetWifiDriverVersion() => mWifiCommands.GetDriverVersion();
        public string GetWifiUSCVersion() => mWifiCommands.GetUscVersion();
        public string GetOemVersion() => mWifiCommands.GetOemVersion();
        public string GetMacAddressWFPM() => mNvmCommands.GetMacAddressWFPM();

        public string GetBluetoothFwVersion() => mBtCommands.GetFwVersion();
        public string GetBluetoothUscVersion() => mBtCommands.GetUscVersion();
        public string GetBluetoothFwPatchNumber() => mBtCommands.GetFwPatchNumber();
        public string GetBluetoothBDAddress() => mBtCommands.GetBDAddress();

        public void DisableActivePark() => mBtCommands.DisableActivePark();

        /// <summary>
        /// StopXvtMode reaches only the Wi-Fi side; Bluetooth is disconnected afterwards.
        /// </summary>
        public void Disconnect(bool StopXvtMode = true)
        {
            mWifiCommands.Disconnect(StopXvtMode);
            mBtCommands.Disconnect();
        }

        public DeviceInfo GetDeviceInfo() => new DeviceInfo() {
            DeviceId = mWifiCommands.GetDeviceID(),
            VendorId = mWifiCommands.GetVendorID(),
            SubSystemId = mWifiCommands.GetSubsystemID(),
            SubSystemVendorId = mWifiCommands.GetSubVendorID()
        };
        public HwRevision GetHwRevision() => new HwRevision()
        {
            MacIdType = mWifiCommands.GetWifiMacIdType(),
            RfIdType = mWifiCommands.GetWifiRfType()
        };

        /// <summary>
        /// Returns the same NVM value as GetMacAddressWFPM.
        /// </summary>
        public string GetMacAddress() => mNvmCommands.GetMacAddressWFPM();
        public bool IsConnected() => mWifiCommands.IsConnected() && mBtCommands.IsConnected();

        public void ResetDriver()
        {
            // Uses the wrapper's MAC type enum, not OEMToolsCore.Enums.MacType; the wrapper's
            // integer is cast directly.
            var macType = (XvtMacType)mWifiCommands.GetWifiMacType();
            
            mLogger?.Log(LogLevel.Trace, $"Reset driver for {macType} device");

            // Three reset paths: the first group only reinitialises the driver, the second group
            // also resets silent mode, and any other MAC type gets a full Reset.
            switch (macType)
            {
                case XvtMacType.Blazar:
                case XvtMacType.Magnetar:
                case XvtMacType.Gale:
                    mWifiCommands.InitDriver();
                    break;
                case XvtMacType.Quasar_b:
                case XvtMacType.Qnj:
                case XvtMacType.Solar_f:
                case XvtMacType.Typhoon:
                    mWifiCommands.InitDriver();
                    mWifiCommands.ResetSilentMode();
                    break;
                default:
                    mWifiCommands.Reset();
                    break;
            }
        }

        private void FwLog(string key, string msg)
        {
            // The key match is exact and case-sensitive. FwError messages are written at Error and
            // then, like every message, at Information.
            if (key.Equals("FwError"))
            {
                mLogger?.Log(LogLevel.Error, msg);
            }
            mLogger?.Log(LogLevel.Information, msg);
        }

        /// <summary>
        /// The wrapper's integer level is cast by position, so 0 is Trace and 5 is Fatal; a value
        /// outside that range passes through as an unnamed LogLevel.
        /// </summary>
        private void DeviceCommandsLoggingMethod(int logLevel, string msg) => mLogger?.Log((LogLevel)logLevel, msg);
    }
}

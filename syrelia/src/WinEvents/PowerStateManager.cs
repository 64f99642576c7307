/*
 * Watches Windows power-setting broadcasts for the lid switch and the AC/DC power source, and
 * posts each change to a sensing service through IHandleRequest. RegisterPowerStateChange must be
 * called first. After that, each broadcast is decoded and compared with the last stored value
 * under a lock, and only real changes are published. Each publish reads the stored field, sends it
 * as JSON, and retries failed posts once a second until the first publish sequence has finished.
 */
using Newtonsoft.Json;
using System;
using System.Net.Http;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using Prinerel.Data.Sensing;
using Prinerel.Data.Utilities;
using System.Windows.Forms;

namespace syrelia.WinEvents
{
    public class PowerStateManager
    {
        private IHandleRequest m_handleR;
        /// <summary>
        /// These hold the last lid state and power source seen. They start as false and the enum's
        /// default, so a first notification equal to these is not published.
        /// </summary>
        private bool _previousLidState;
        private PowerSource _previousPowerState;
        /// <summary>
        /// Both publish methods share this flag. Retries happen only while it is true, and
        /// whichever publish finishes first clears it.
        /// </summary>
        private bool isFirstUpdate = true;
        private HttpClient m_httpClient;
        private IWindowsEventsHandler m_winEventsHandler;

        /// <summary>
        /// These identifiers are used both to register for notifications and to tell incoming
        /// broadcasts apart.
        /// </summary>
        private static Guid GUID_LIDSWITCH_STATE_CHANGE = new Guid("BA3E0F4D-B817-4094-A2D1-D56379E6A0F3");
        private static Guid GUID_ACDC_POWER_SOURCE = new Guid("5d3e9a59-e9D5-4b00-a6bd-ff34ff516548");
        private static readonly int DEVICE_NOTIFY_WINDOW_HANDLE = 0;
        private static readonly int WM_POWERBROADCAST = 0x0218;
        private static readonly int PBT_POWERSETTINGCHANGE = 0x8013;

        /// <summary>
        /// This is the header that lParam points at for a power-setting change. Only the first
        /// payload byte is kept in Data, and both settings are decoded from it.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 4)]
        internal struct POWERBROADCAST_SETTING
        {
            public Guid PowerSetting;
            public uint DataLength;
            public byte Data;
        }


        public PowerStateManager(IHandleRequest handleR, HttpClient httpClient, IWindowsEventsHandler winEventsHandler)
        {
            m_handleR = handleR;
            m_httpClient = httpClient;
            m_winEventsHandler = winEventsHandler;
        }

        /// <summary>
        /// Both settings target the handler's window, and OnWinEvent is added to the callbacks that
        /// window runs for every message it receives.
        /// </summary>
        public void RegisterPowerStateChange()
        {
            m_winEventsHandler.RegisterPowerSettingNotification(GUID_LIDSWITCH_STATE_CHANGE, DEVICE_NOTIFY_WINDOW_HANDLE);
            m_winEventsHandler.RegisterPowerSettingNotification(GUID_ACDC_POWER_SOURCE, DEVICE_NOTIFY_WINDOW_HANDLE);
            m_winEventsHandler.RegisterWinNotifications(OnWinEvent);
        }


        private bool OnWinEvent(Message evt)
        {
            if (evt.Msg == WM_POWERBROADCAST)
            {
                OnPowerBroadcast(evt.WParam, evt.LParam);
            }

            return true;
        }


        private void OnPowerBroadcast(IntPtr wParam, IntPtr lParam)
        {
            if ((int)wParam == PBT_POWERSETTINGCHANGE)
            {
                var ps = (POWERBROADCAST_SETTING)Marshal.PtrToStructure(lParam, typeof(POWERBROADCAST_SETTING));
                if (ps.PowerSetting == GUID_LIDSWITCH_STATE_CHANGE)
                {
                    bool val = ps.Data != 0;
                    lock (this)
                    {
                        if (val != _previousLidState)
                        {
                            _previousLidState = val;
                            // This call is not awaited. The publish builds its payload from
                            // _previousLidState before its first await, so it sends the value just
                            // stored inside the lock.
                            PublishLidStateChangedAsync();
                        }
                    } 
                }
                else if (ps.PowerSetting == GUID_ACDC_POWER_SOURCE)
                {
                    // A payload byte of 0 means AC, and any other value, such as 1, maps to DC.
                    var newVal = ps.Data == 0 ? PowerSource.AC : PowerSource.DC;
                    lock (this)
                    {
                        if (newVal != _previousPowerState)
                        {
                            _previousPowerState = newVal;
                            PublishPowerSourceChangedAsync();
                        }
                    }
                }
            }
        }

        private async Task PublishLidStateChangedAsync()
        {

            var command_id = "SensingService/SetLidStateChange";
            LidStateData data = new LidStateData() { LidState = _previousLidState };
            var num_retries = 0;
            // Because the loop tests num_retries <= max_retries, up to six retries follow the
            // first post, for seven attempts one second apart.
            var max_retries = 5;
            var response = new ResponseModel() { result = false };
            response = await m_handleR.GenericPostReq(command_id, new StringContent(JsonConvert.SerializeObject(data, Formatting.Indented)), m_httpClient, quiet: true);
            while (isFirstUpdate && !response.result && num_retries <=  max_retries)
            {
                num_retries++;
                // Waits a second between retries, yielding the calling thread, which can be the
                // window's message thread.
                await Task.Delay(1000);
                response = await m_handleR.GenericPostReq(command_id, new StringContent(JsonConvert.SerializeObject(data, Formatting.Indented)), m_httpClient, quiet: true);
            }
            // The flag is cleared after the first sequence ends, whether it succeeded or not, so
            // later publishes from either method get one attempt.
            isFirstUpdate = false;

        }

        private async Task PublishPowerSourceChangedAsync()
        {
            var command_id = "SensingService/SetPowerSourceChange";
            PowerSourceData data = new PowerSourceData() { PowerSource = _previousPowerState == PowerSource.AC ? "AC" : "DC" };
            var num_retries = 0;
            var max_retries = 5;
            var response = new ResponseModel() { result = false };
            response = await m_handleR.GenericPostReq(command_id, new StringContent(JsonConvert.SerializeObject(data, Formatting.Indented)), m_httpClient, quiet: true);
            // This uses the same retry rule as the lid publish, gated by the shared isFirstUpdate
            // flag.
            while (isFirstUpdate && !response.result && num_retries <= max_retries)
            {
                num_retries++;
                await Task.Delay(1000);
                response = await m_handleR.GenericPostReq(command_id, new StringContent(JsonConvert.SerializeObject(data, Formatting.Indented)), m_httpClient, quiet: true);
            }
            isFirstUpdate = false;

        }
    }
}

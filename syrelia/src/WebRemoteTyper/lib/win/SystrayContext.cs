using System;
using System.Net.Http;
using System.Threading;
using System.Windows.Forms;
using syrelia;
using syrelia.AppContext.PRINEREL;
using syrelia.AppContext.PRINEREL.SensingHID;
using syrelia.WinEvents;
using VersionChecker;

namespace WebRemoteTyper.lib.win
{
    /// <summary>
    /// The tray context the program runs: the menu on the tray icon, lid and power-source sensing
    /// and the hot key (Ctrl+Alt+H shows the time of the last input) when switched on, and a look for
    /// a newer version at start.
    /// </summary>
    public class SystrayContext : SystrayApplicationContext
    {
        internal const string ToolName = "PRINEREL2G";
        private readonly SensingHIDManager m_hidManager;

        public SystrayContext(string appName, IHandleRequest handleR, PopupForm popup, HIDPopupForm hidPopup,
            HttpClient httpClient, IWindowsEventsHandler winEventsHandler, IHotKeysManager hotKeysManager,
            bool sensing_enabled, bool sensing_hid, PowerStateManager powerStateManager, SensingHIDManager hidManager)
            : base(handleR, popup, hidPopup, httpClient, winEventsHandler, hotKeysManager, sensing_enabled, sensing_hid,
                powerStateManager, hidManager)
        {
            m_hidManager = hidManager;
            notifyIcon.Text = appName;
            notifyIcon.ContextMenu = new ContextMenu(new[] { openMenuItem, dumpAndCollectMI, reportIssueMI, exitMI });
            if (m_sensing_enabled)
                powerStateManager?.RegisterPowerStateChange();
            if (m_sensing_hid)
            {
                hotKeysList[Keys.H] = KeyModifiers.Control | KeyModifiers.Alt;
                m_hotKeysManager?.RegisterHotKeys(hotKeysList, m_winEventsHandler, OnHotKeyPressed);
            }

            CheckForNewerVersion();
        }

        /// <summary>
        /// Looks for a newer version of the tool with VersionChecker and, when one is found, shows
        /// the update form, whose own message loop holds the start until it is closed, unless "Do not
        /// show again" was chosen for that version. A check that fails (no LatestVersion.json, an
        /// unreadable folder) shows nothing.
        /// </summary>
        private void CheckForNewerVersion()
        {
            try
            {
                var version = typeof(SystrayContext).Assembly.GetName().Version;
                var checker = new VersionCheckerService();
                if (checker.IsLatestVersion(version, ToolName) == CheckerStatusEnum.UpdateAvailable &&
                    !checker.IsDoNotShowAgain(checker.GetLatestVersion(ToolName).ToString(), ToolName))
                {
                    CheckVersionUpdate(version);
                    // Mono leaves a plain context behind when a message loop ends and does not put
                    // the Forms one back for the next, which the tray's awaits need to come back to
                    // this thread.
                    SynchronizationContext.SetSynchronizationContext(new WindowsFormsSynchronizationContext());
                }
            }
            catch (Exception)
            {
            }
        }

        private void OnHotKeyPressed(object sender, HotKeyEventArgs e)
        {
            m_hidPopup?.ShowPopup(notifyIcon.Text, true,
                $"{e.Modifiers} + {e.Key}: last input at {m_hidManager?.GetLastInputTime():T}");
        }
    }

    public class SystrayContextFactory : ISystrayContextFactory
    {
        public SystrayApplicationContext GetSystrayContext(string appName, IHandleRequest handleR, PopupForm popup,
            HIDPopupForm hidPopup, HttpClient httpClient, IWindowsEventsHandler winEventHandler,
            IHotKeysManager hotKeysManager = null, bool sensing_enabled = false, bool sensing_hid = false,
            PowerStateManager powerStateManager = null, SensingHIDManager hidManager = null)
        {
            return new SystrayContext(appName, handleR, popup, hidPopup, httpClient, winEventHandler, hotKeysManager,
                sensing_enabled, sensing_hid, powerStateManager, hidManager);
        }
    }
}

/*
 * Runs a system tray icon whose actions open the service address, trigger log dumps, report issues
 * and exit, all by calling an HTTP service through IHandleRequest, with results shown as popups.
 * Two WinForms timers tick on the UI thread and share state with the public notification methods
 * under lock(this): one waits for a report to finish, the other shows queued driver-reset notices.
 * A report follows a fixed order: DumpGenerateReportButtonAsync posts feedback, raises the
 * in-progress flag and starts the polling timer, OnReportCreated later stores the data and clears
 * the flag, and the next tick shows the result and stops the timer.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Net.Http;
using System.Windows.Forms;
using syrelia.AppContext;
using syrelia.AppContext.PRINEREL;
using syrelia.AppContext.PRINEREL.SensingHID;
using syrelia.WinEvents;
using Newtonsoft.Json;
using Tulpep.NotificationWindow;
using WtfPlugin.Net.Api.Service.Logger;
using WinFormVersionNotifier;
using VersionChecker;


namespace syrelia
{
    /// <summary>
    /// The four menu items are built in the constructor but are not attached to notifyIcon anywhere
    /// in this class.
    /// </summary>
    public abstract class SystrayApplicationContext : ApplicationContext
    {
        public NotifyIcon notifyIcon;
        protected MenuItem openMenuItem, dumpAndCollectMI, exitMI, reportIssueMI;
        protected IHandleRequest m_handleR;
        protected PopupForm m_popup;
        protected HIDPopupForm m_hidPopup;
        protected HttpClient m_httpClient;
        protected bool m_sensing_hid;
        protected bool m_sensing_enabled;
        protected IWindowsEventsHandler m_winEventsHandler;
        protected IHotKeysManager m_hotKeysManager;
        protected Dictionary<Keys, KeyModifiers> hotKeysList = new Dictionary<Keys, KeyModifiers>();
        /// <summary>
        /// Set when a report is requested and cleared by OnReportCreated or by a failed feedback
        /// post; the polling tick shows the popup once it reads false.
        /// </summary>
        protected bool m_isDumpReportInProgress = false;
        /// <summary>
        /// Report text from OnReportCreated; if it contains "Generate report failed" the popup is
        /// shown as a failure. Reset to empty after each popup.
        /// </summary>
        protected String m_DumpReportData = "";
        /// <summary>
        /// Started only after a feedback post succeeds, and stopped by its own tick once the popup
        /// is shown.
        /// </summary>
        private readonly Timer m_pollingDumpReportTimer;
        private readonly Timer m_notifyPresetResetTimer;
        /// <summary>
        /// Pending-notice flag and text, written by NotifyPresetReset and consumed by the reset
        /// timer, both under lock(this).
        /// </summary>
        private Boolean m_showPresetReapplyPopup;
        private String notifyPresetChangeMessage = "";
        ILogger m_logger = null;

        public SystrayApplicationContext(IHandleRequest handleR, PopupForm popup, HIDPopupForm hidPopup, HttpClient httpClient, IWindowsEventsHandler winEventsHandler, IHotKeysManager hotKeysManager = null, bool sensing_enabled = false, bool sensing_hid = false, PowerStateManager powerStateManager = null, SensingHIDManager hidManager = null)
        {
            openMenuItem = new MenuItem("Open", new EventHandler(OpenApp));
            dumpAndCollectMI = new MenuItem("Dump and Collect", new EventHandler(DumpAndCollectAsync));
            reportIssueMI = new MenuItem("Report an issue", new EventHandler( (sender, e) => ReportAsync() ));
            exitMI = new MenuItem("Exit", new EventHandler(Exit));

            openMenuItem.DefaultItem = true;

            // Place an icon in the system tray
            notifyIcon = new NotifyIcon();
            notifyIcon.Icon = Properties.Resources.Icon1;
            notifyIcon.Visible = true;

            m_handleR = handleR;
            m_popup = popup;
            m_hidPopup = hidPopup;
            m_httpClient = httpClient;
            m_sensing_hid = sensing_hid;
            m_sensing_enabled = sensing_enabled;
            m_winEventsHandler = winEventsHandler;
            m_hotKeysManager = hotKeysManager;
            // Both are System.Windows.Forms timers, so their ticks run on the thread owning the
            // message loop and can show popups directly; 500 ms bounds how long a finished report
            // or reset notice waits before appearing.
            m_pollingDumpReportTimer = new Timer();
            m_pollingDumpReportTimer.Tick += new EventHandler(PollingDumpReportProgress);
            m_pollingDumpReportTimer.Interval = 500;

            m_notifyPresetResetTimer = new Timer();
            m_notifyPresetResetTimer.Tick += new EventHandler(NotifyPresetResetAttempt);
            m_notifyPresetResetTimer.Interval = 500;
            // Unlike the report timer, this one runs from construction until Exit, checking the
            // pending-notice flag on each tick.
            m_notifyPresetResetTimer.Start();
        }

        /// <summary>
        /// Reads the flag and the data under the same lock OnReportCreated writes them with, so a
        /// cleared flag is never paired with old data. An empty report string counts as success.
        /// </summary>
        private void PollingDumpReportProgress(Object myObject, EventArgs myEventArgs)
        {
            lock (this)
            {
                if (!m_isDumpReportInProgress && m_popup != null)
                {
                    bool success = !m_DumpReportData.Contains("Generate report failed");
                    m_popup.ShowPopup(notifyIcon.Text, success, m_DumpReportData);
                    m_isDumpReportInProgress = false;
                    m_DumpReportData = "";
                    m_pollingDumpReportTimer.Stop();
                }
            }
        }
        /// <summary>
        /// The flag makes each notice one-shot: two NotifyPresetReset calls within one 500 ms tick
        /// produce a single popup with the later message.
        /// </summary>
        private void NotifyPresetResetAttempt(Object myObject, EventArgs myEventArgs)
        {
            lock (this)
            {
                if (m_popup != null)
                {
                    if (m_showPresetReapplyPopup)
                    {
                        m_showPresetReapplyPopup = false;
                        m_popup.ShowPopup("Driver Reset", true, notifyPresetChangeMessage);
                    }
                }
            }
        }
        /// <summary>
        /// Only records the notice under the lock; the popup itself appears on the next reset-timer
        /// tick.
        /// </summary>
        public void NotifyPresetReset(string message)
        {
            lock (this)
            {
                notifyPresetChangeMessage = message;
                m_showPresetReapplyPopup = true;
            }
        }

        /// <summary>
        /// Completes the report sequence: clearing the flag lets the next polling tick show this
        /// data and stop the timer.
        /// </summary>
        public void OnReportCreated(String data)
        {
            lock (this)
            {
                m_DumpReportData = data;
                m_isDumpReportInProgress = false;
            }
        }

        public async void DumpGenerateReportButtonAsync(SendReportData data)
        {
            string command_id = "prinerel/set_feedback";
            string msg = "";

            // The feedback goes out as indented JSON in a StringContent, which defaults to a
            // text/plain UTF-8 body.
            var ret = await m_handleR.GenericPostReq(command_id, new StringContent(JsonConvert.SerializeObject(data, Formatting.Indented)), m_httpClient);
            if (ret.result)
            {
                lock (this)
                {
                    // The flag is raised and the timer started before dump_report is requested, so
                    // the polling tick waits for OnReportCreated instead of acting on stale state.
                    m_isDumpReportInProgress = true;
                    m_pollingDumpReportTimer.Start();
                }

                command_id = "prinerel/dump_report";
                // ret now reflects the dump_report request and msg stays empty on this path, so
                // the popup below reports only that request's success.
                ret = await m_handleR.GenericGetReq(command_id, m_httpClient);
            }
            else
            {
                // On failure the polling timer is never started, so the popup below is the only
                // report of the outcome.
                msg = "Failed to create report. Check PRINEREL2G log for more details";
                lock (this)
                {
                    m_isDumpReportInProgress = false;
                }
            }

            if (m_popup != null)
                m_popup.ShowPopup(notifyIcon.Text, ret.result, msg);
        }

        public async void DumpAndCollectAsync(object sender = null, EventArgs e = null)
        {
            // This failure text stays unless the progress poll ends with isDumpInProgress false.
            string msg = "Failed to collect logs. Check PRINEREL2G log for more details";
            string command = "prinerel/commands/dump";
            var ret = await m_handleR.GenericGetReq(command, m_httpClient);
            // The first popup only says whether the dump command was accepted; a second follows
            // after polling.
            if (m_popup != null)
                m_popup.ShowPopup(notifyIcon.Text, ret.result, "");

            if (ret.result)
            {
                bool isDumpInProgress = true;
                command = "actors/get_dump_in_progress";
                int count = 0;
                // Up to 41 polls three seconds apart, roughly two minutes in total. Each wait is
                // awaited like the requests, so the calling thread is not blocked.
                while (isDumpInProgress && count <= 40)
                {
                    count++;
                    await System.Threading.Tasks.Task.Delay(3000);
                    ret = await m_handleR.GenericGetReq(command, m_httpClient);
                    // A failed progress request stops polling with isDumpInProgress still true, so
                    // the failure message is shown with result false.
                    if (!ret.result)
                    {
                        break;
                    }
                    // Read from ret.message; GenericGetReq puts the whole parsed reply there when
                    // the reply lacks result and message fields.
                    isDumpInProgress = (bool)ret.message.isDumpInProgress;
                }

                if (!isDumpInProgress)
                    msg = "Logs collected successfully";
            }
            if (m_popup != null)
                m_popup.ShowPopup(notifyIcon.Text, ret.result, msg);
        }

        public async void DumpAsync(String dump_reason)
        {
            string command_id = "prinerel/commands/dump";
            var json = new { Report = "Report" };
            // Posts a fixed {"Report": "Report"} body and does not inspect the reply, so no popup
            // follows, though GenericPostReq may still show a message box because quiet is left
            // false.
            var ret = await m_handleR.GenericPostReq(command_id, new StringContent(JsonConvert.SerializeObject(json, Formatting.Indented)), m_httpClient);
        }

        public void SetLogger(ILogger logger)
        {
            m_logger = logger;
        }

        /// <summary>
        /// Both logging helpers do nothing until SetLogger supplies a logger.
        /// </summary>
        private void LogInfo(string msg)
        {
            if (m_logger != null)
            {
                m_logger.Info(msg);
            }
        }
        private void LogErr(string msg)
        {
            if (m_logger != null)
            {
                m_logger.Error(msg);
            }
        }

        protected async void UploadReport()
        {
            var processes = Process.GetProcessesByName("wtfbox");
            // upload_delete is sent only when more than one process named "wtfbox" is running;
            // with one or none nothing is sent.
            if (processes.Length > 1)
            {
                string command_id = "Upload_service/upload_delete";
                await m_handleR.GenericGetReq(command_id, m_httpClient);
            }
        }

        protected void OpenApp(object sender = null, EventArgs e = null)
        {
            ProcessStartInfo ps = new ProcessStartInfo(m_handleR.m_uriPrefix.Replace("api",""));
            Process.Start(ps);
        }

        protected void Exit(object sender = null, EventArgs e = null)
        {
            // The reset timer is stopped first so no popup is raised once the icon is gone; hiding
            // and disposing the icon removes it from the tray at once rather than when the pointer
            // next passes over it.
            m_notifyPresetResetTimer.Stop();
            notifyIcon.Visible = false;
            notifyIcon.Dispose();
            Application.Exit();
        }

        protected String ExecuteCommand(String workdir, String command)
        {
            // Runs the command through cmd /c in workdir with no window, capturing both output
            // streams.
            var proc = Process.Start(new ProcessStartInfo("cmd.exe", "/c " + command) {
                CreateNoWindow = true,
                UseShellExecute = false,
                RedirectStandardError = true,
                RedirectStandardOutput = true,
                WorkingDirectory = workdir
            });

            string result = "";
            // Handlers are attached before reading starts so no early line is missed; each stdout
            // line is appended after a newline and each stderr line after "\n error>>", so output
            // "ok" yields "\nok".
            proc.OutputDataReceived += (sender, e) => {
                result = result + "\n" + e.Data;
            };
            proc.BeginOutputReadLine();

            proc.ErrorDataReceived += (sender, e) => {
                result = result + "\n error>>" + e.Data;
            };
            proc.BeginErrorReadLine();

            // The parameterless WaitForExit also waits for redirected asynchronous output to
            // drain, so result is complete when it is returned.
            proc.WaitForExit();
            proc.Close();
            return result;
        }

        public void CheckVersionUpdate(Version currentVersion)
        {
            try
            {
                var toolInfo = new ToolInfo { ToolName = "PRINEREL2G", LatestVersion = currentVersion };
                UpdateVersionForm versionForm = new UpdateVersionForm(toolInfo);
                // Closing the form with the do-not-show option records it for the version found, so
                // the next start skips the form, and asks the service to stop further update
                // notifications; a failure is only logged.
                versionForm.OnWindowClosed += async (sender, doNotShowNotif) =>
                {
                    if (doNotShowNotif)
                    {
                        var checker = new VersionCheckerService();
                        checker.DoNotShowAgain(checker.GetLatestVersion(toolInfo.ToolName).ToString(), toolInfo.ToolName);
                        string command = "VersionUpdaterService/stop_update_notification";
                        var ret = await m_handleR.GenericPostReq(command, new StringContent("true"), m_httpClient);
                        if (!ret.result)
                        {
                            m_logger?.Error($"Couldn't send {command}. ");
                        }
                    }
                    versionForm.Close();
                };

                // Application.Run blocks this thread in a message loop until the form closes; any
                // exception from building or running the form ends the method silently.
                Application.Run(versionForm);
            }
            catch
            {
                return;
            };
        }

        protected void ReportAsync()
        {
            // At most one ReportDetails window: a new one opens only when none is open, and
            // ShowDialog keeps this handler waiting until it closes.
            int formsCount = Application.OpenForms.OfType<ReportDetails>().Count();
            if (0 == formsCount)
            {
                var form = new ReportDetails(this, m_handleR, m_httpClient, m_popup, m_logger);
                form.ShowDialog();
            }
        }
    }
}

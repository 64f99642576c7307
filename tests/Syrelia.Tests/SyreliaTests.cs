using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using System.Windows.Forms;
using Newtonsoft.Json.Linq;
using syrelia;
using syrelia.AppContext;
using syrelia.WinEvents;
using WebRemoteTyper.lib.win;
using WinFormVersionNotifier;
using Xunit;
using Xunit.Abstractions;
using Xunit.Sdk;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Syrelia.Tests
{
    /// <summary>
    /// The tray app's jobs, through its menu items and its hidden window, against the running host.
    /// Exit ends the app, so it runs last.
    /// </summary>
    [TestCaseOrderer("Syrelia.Tests.ExitLastOrderer", "Syrelia.Tests")]
    public class SyreliaTests : IClassFixture<SyreliaFixture>
    {
        private readonly SyreliaFixture m_Fixture;

        public SyreliaTests(SyreliaFixture fixture)
        {
            m_Fixture = fixture;
        }

        [Fact]
        public void StartShowsTheTrayIconWithItsMenu()
        {
            var icon = m_Fixture.Context.notifyIcon;
            // Read through OnUi because the icon and its menu belong to the tray app's thread.
            Assert.True(m_Fixture.OnUi(() => icon.Visible));
            Assert.Equal(new[] { "Open", "Dump and Collect", "Report an issue", "Exit" },
                m_Fixture.OnUi(() => icon.ContextMenu.MenuItems.Cast<MenuItem>().Select(item => item.Text).ToArray()));

            // The program itself, from its Main, keeps running (a failed start prints and exits).
            var exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "syrelia.exe");
            // A second copy under mono with the same config: still running after five seconds
            // counts as started, and an exit before that fails with its output as the message.
            using (var program = Process.Start(new ProcessStartInfo("mono", $"\"{exe}\" \"{m_Fixture.ConfigFile}\"")
                   { UseShellExecute = false, RedirectStandardOutput = true }))
            {
                var exited = program.WaitForExit(5000);
                if (!exited) program.Kill();
                Assert.False(exited, program.StandardOutput.ReadToEnd());
            }
        }

        [Fact]
        public void DumpAndCollectShowsTheSuccessOrFailureToast()
        {
            var logs = Path.Combine(m_Fixture.HostFolder, "logs");
            var before = Directory.Exists(logs) ? Directory.GetDirectories(logs).Length : 0;
            // Posted rather than run through OnUi, since the dump goes on after the click returns;
            // the test waits for the toast instead.
            m_Fixture.Ui.Post(_ => MenuItem("Dump and Collect").PerformClick(), null);
            SyreliaFixture.WaitFor(() => Toasts().Contains("Logs collected successfully"), "the success toast");
            // Exactly one new logs folder per dump.
            Assert.Equal(before + 1, Directory.GetDirectories(logs).Length);

            // A gateway that has no such service: the failure toast.
            using (var http = new HttpClient())
            {
                // Same factory, but its requests go under "none/", a path the gateway has no
                // service for. Its icon is disposed at the end so only the fixture's icon stays.
                var failing = m_Fixture.OnUi(() => new SystrayContextFactory().GetSystrayContext("syrelia",
                    new HandleRequest(m_Fixture.ApiUri + "none/"), new PopupForm(), null, http, null));
                m_Fixture.Ui.Post(_ => failing.DumpAndCollectAsync(), null);
                SyreliaFixture.WaitFor(() => Toasts().Contains("Failed to collect logs. Check PRINEREL2G log for more details"),
                    "the failure toast");
                m_Fixture.OnUi(() =>
                {
                    failing.notifyIcon.Dispose();
                    return 0;
                });
            }
        }

        [Fact]
        public void ReportAnIssueDumpsUploadsTheCheckedFilesDescribesAndCollects()
        {
            var attached = Path.Combine(m_Fixture.Folder, "attached.txt");
            var leftOut = Path.Combine(m_Fixture.Folder, "left-out.txt");
            // Arbitrary bytes, compared byte for byte with the copy in the report.
            var trace = new byte[] { 0x74, 0xFC, 0x80, 0xFF, 0x0A };
            File.WriteAllBytes(attached, trace);
            File.WriteAllText(leftOut, "not to be sent");

            m_Fixture.Ui.Post(_ => MenuItem("Report an issue").PerformClick(), null);
            ReportDetails form = null;
            SyreliaFixture.WaitFor(() => (form = m_Fixture.OpenForms().OfType<ReportDetails>().FirstOrDefault(f => f.Visible)) != null,
                "the report form");
            // Each list is read after the choice before it: index 0 gives Wi-Fi, index 1 then
            // gives Throughput, index 0 then gives Low throughput, hence the problem text checked
            // below.
            var lists = m_Fixture.OnUi(() =>
            {
                var result = new List<string[]> { Items(form, "reportDetailsComboBox0") };
                Field<ComboBox>(form, "reportDetailsComboBox0").SelectedIndex = 0;
                result.Add(Items(form, "reportDetailsComboBox1"));
                Field<ComboBox>(form, "reportDetailsComboBox1").SelectedIndex = 1;
                result.Add(Items(form, "reportDetailsComboBox2"));
                Field<ComboBox>(form, "reportDetailsComboBox2").SelectedIndex = 0;
                Field<RichTextBox>(form, "additionalInfoTextBox").Text = "Drops every few minutes";
                // Only the checked file is expected in the report's attached_files.
                Field<CheckedListBox>(form, "attachedFilesListBox").Items.Add(attached, CheckState.Checked);
                Field<CheckedListBox>(form, "attachedFilesListBox").Items.Add(leftOut, CheckState.Unchecked);
                return result;
            });
            Assert.Equal(new[] { "Wi-Fi", "Bluetooth", "Tray app" }, lists[0]);
            Assert.Equal(new[] { "Connection", "Throughput" }, lists[1]);
            Assert.Equal(new[] { "Low throughput", "Stalls" }, lists[2]);

            m_Fixture.Ui.Post(_ => Field<Button>(form, "generate_report_button").PerformClick(), null);
            string folder = null;
            // Done when the newest logs folder has its zip under collected and the attached file
            // copied in.
            SyreliaFixture.WaitFor(() => (folder = LatestLogsFolder()) != null &&
                File.Exists(Path.Combine(m_Fixture.HostFolder, "collected", Path.GetFileName(folder) + ".zip")) &&
                File.Exists(Path.Combine(folder, "attached_files", "attached.txt")), "the collected report");
            var description = JObject.Parse(File.ReadAllText(Path.Combine(folder, "event_description.json")));
            // data is a JSON string inside the description, so it is parsed on its own.
            var data = JObject.Parse((string)description["data"]);
            Assert.Equal("Wi-Fi -> Throughput -> Low throughput", (string)data["problem"]);
            Assert.Equal("Drops every few minutes", (string)data["details"]);
            Assert.Equal(folder, (string)description["logs_name"]);
            Assert.Equal(trace, File.ReadAllBytes(Path.Combine(folder, "attached_files", "attached.txt")));
            Assert.False(File.Exists(Path.Combine(folder, "attached_files", "left-out.txt")));
        }

        [Fact]
        public void LidAndPowerSourceChangesArePostedToSensingService()
        {
            // Each setting carries data 1; the service is expected to store LidState true and
            // PowerSource DC.
            SendPowerSetting(new Guid("BA3E0F4D-B817-4094-A2D1-D56379E6A0F3"), 1);
            SendPowerSetting(new Guid("5d3e9a59-e9D5-4b00-a6bd-ff34ff516548"), 1);
            var state = Path.Combine(m_Fixture.HostFolder, "sensing.json");
            SyreliaFixture.WaitFor(() => File.Exists(state) && File.ReadAllText(state).Contains("PowerSource") &&
                File.ReadAllText(state).Contains("LidState"), "the sensing state");
            var sensing = JObject.Parse(File.ReadAllText(state));
            Assert.True((bool)sensing["LidState"]);
            Assert.Equal("DC", (string)sensing["PowerSource"]);
        }

        [Fact]
        public void HotKeyReachesItsCallback()
        {
            // Ctrl+Alt+H pressed on the X display; the popup tells the time of that input.
            const string popup = "Alt, Control + H: last input at ";
            // Taken before the key press; the shown time must fall between this, less one second
            // of slack, and now.
            var pressed = DateTime.Now;
            Process.Start("xdotool", "key ctrl+alt+h").WaitForExit();
            string text = null;
            SyreliaFixture.WaitFor(() => (text = Toasts().FirstOrDefault(t => t.StartsWith(popup))) != null, "the hot key's popup");
            Assert.InRange(DateTime.Parse(text.Substring(popup.Length)), pressed.AddSeconds(-1), DateTime.Now);
        }

        [Fact]
        public void NewerVersionAtStartShowsTheUpdateFormAndItsChoiceReachesTheService()
        {
            // The fixture's start found PRINEREL2G_99.1.0, and answered the form with "Do not show again".
            Assert.Contains("available: 99.1.0", m_Fixture.UpdateFormText);
            var state = Path.Combine(m_Fixture.HostFolder, "version_updater.json");
            // Written once the "Do not show again" choice reaches the service.
            SyreliaFixture.WaitFor(() => File.Exists(state), "the stopped notifications");
            Assert.False((bool)JObject.Parse(File.ReadAllText(state))["update_notification"]);
            Assert.DoesNotContain(m_Fixture.OpenForms(), form => form is UpdateVersionForm);

            // A later start that finds the same version shows no form.
            var newer = Directory.CreateDirectory(Path.Combine(m_Fixture.VersionsFolder, "PRINEREL2G_99.1.0"));
            SystrayApplicationContext again = null;
            m_Fixture.Ui.Post(_ => again = new SystrayContextFactory().GetSystrayContext("syrelia", null, null, null, null, null), null);
            // Either the context comes back, or the update form appears and holds the start,
            // leaving again null.
            SyreliaFixture.WaitFor(() => again != null || m_Fixture.OpenForms().Any(form => form is UpdateVersionForm), "the next start");
            newer.Delete();
            Assert.NotNull(again);
            m_Fixture.OnUi(() =>
            {
                again.notifyIcon.Dispose();
                return 0;
            });
        }

        [Fact]
        public async Task ReplyWithoutResultPassesForGetAndFailsForPost()
        {
            var handleR = new HandleRequest(m_Fixture.ApiUri);
            using (var http = new HttpClient())
            {
                // The GET passes with a boolean isDumpInProgress; the POST to the same endpoint
                // fails.
                var get = await handleR.GenericGetReq("actors/get_dump_in_progress", http, true);
                Assert.True(get.result);
                Assert.Equal(JTokenType.Boolean, ((JToken)get.message.isDumpInProgress).Type);

                var post = await handleR.GenericPostReq("actors/get_dump_in_progress", new StringContent(""), http, true);
                Assert.False(post.result);
            }
        }

        [Fact]
        public async Task FailureShowsTheServerMessageUnlessQuiet()
        {
            // Nothing is expected to listen on port 1, so every request fails to connect.
            var handleR = new HandleRequest("http://127.0.0.1:1/api/");
            using (var http = new HttpClient())
            {
                var quiet = await handleR.GenericGetReq("actors/get_dump_in_progress", http, true);
                Assert.False(quiet.result);
                Assert.Equal("Failed to send command", (string)quiet.message);
                Assert.DoesNotContain(m_Fixture.OpenForms(), IsMessageBox);

                ResponseModel loud = null;
                // Posted so the message box opens on the tray app's thread; loud is set when the
                // awaited request finishes, which is waited for after the box is closed.
                m_Fixture.Ui.Post(async _ => loud = await handleR.GenericPostReq("prinerel/commands/dump", new StringContent(""), http), null);
                Form box = null;
                SyreliaFixture.WaitFor(() => (box = m_Fixture.OpenForms().FirstOrDefault(IsMessageBox)) != null, "the message box");
                Assert.StartsWith("The server is not responding",
                    (string)box.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(box));
                m_Fixture.OnUi(() =>
                {
                    box.Close();
                    return 0;
                });
                SyreliaFixture.WaitFor(() => loud != null, "the failed request");
                Assert.False(loud.result);
            }
        }

        [Fact]
        public void ExitEndsTheProgram()
        {
            var disposed = false;
            // Hooked before the click so the disposal during exit is seen.
            m_Fixture.Context.notifyIcon.Disposed += (sender, e) => disposed = true;
            m_Fixture.Ui.Post(_ => MenuItem("Exit").PerformClick(), null);
            // The thread ends only once the message loop has quit.
            Assert.True(m_Fixture.UiThread.Join(10000));
            Assert.True(disposed);
        }

        /// <summary>
        /// Exactly one menu item must carry the text.
        /// </summary>
        private MenuItem MenuItem(string text) =>
            m_Fixture.Context.notifyIcon.ContextMenu.MenuItems.Cast<MenuItem>().Single(item => item.Text == text);

        /// <summary>
        /// The texts of the toasts shown now (their windows are titled "... notification").
        /// </summary>
        private List<string> Toasts() => m_Fixture.OnUi(() => Application.OpenForms.Cast<Form>()
            .Where(f => f.Visible && f.Text.EndsWith(" notification"))
            .SelectMany(f => f.Controls.OfType<Label>().Skip(1).Select(l => l.Text)).ToList());

        private static bool IsMessageBox(Form form) => form.GetType().Name == "MessageBoxForm";

        private string LatestLogsFolder()
        {
            var logs = Path.Combine(m_Fixture.HostFolder, "logs");
            // Names are sorted as strings and the last taken as the newest, which holds while the
            // host names its folders to sort by time.
            return Directory.Exists(logs) ? Directory.GetDirectories(logs).OrderBy(d => d).LastOrDefault() : null;
        }

        /// <summary>
        /// A WM_POWERBROADCAST / PBT_POWERSETTINGCHANGE message carrying a POWERBROADCAST_SETTING.
        /// </summary>
        private void SendPowerSetting(Guid setting, byte data)
        {
            // 24 bytes: the 16-byte GUID, a 4-byte data length at 16 set to 1, the data byte at
            // 20, rounded up to a multiple of 4.
            var block = Marshal.AllocHGlobal(24);
            try
            {
                Marshal.Copy(setting.ToByteArray(), 0, block, 16);
                Marshal.WriteInt32(block, 16, 1);
                Marshal.WriteByte(block, 20, data);
                // SendToWindow returns only after the window has handled the message, so the block
                // is freed after use.
                SendToWindow(0x0218, new IntPtr(0x8013), block);
            }
            finally
            {
                Marshal.FreeHGlobal(block);
            }
        }

        /// <summary>
        /// Hands a window message to the app's hidden events window, as the system would.
        /// </summary>
        private void SendToWindow(int msg, IntPtr wParam, IntPtr lParam)
        {
            // The hidden window is private to the context; its WndProc is called by reflection on
            // the tray app's thread, as the system would call it.
            var window = (WindowsEventsHandler)typeof(SystrayApplicationContext)
                .GetField("m_winEventsHandler", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(m_Fixture.Context);
            var wndProc = typeof(WindowsEventsHandler).GetMethod("WndProc", BindingFlags.NonPublic | BindingFlags.Instance);
            m_Fixture.OnUi(() => wndProc.Invoke(window, new object[] { Message.Create(window.Handle, msg, wParam, lParam) }));
        }

        private static T Field<T>(object owner, string name) =>
            (T)owner.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(owner);

        private static string[] Items(ReportDetails form, string comboBox) =>
            Field<ComboBox>(form, comboBox).Items.Cast<string>().ToArray();
    }

    public class ExitLastOrderer : ITestCaseOrderer
    {
        /// <summary>
        /// false sorts before true, so ExitEndsTheProgram runs last and the rest run by name.
        /// </summary>
        public IEnumerable<TTestCase> OrderTestCases<TTestCase>(IEnumerable<TTestCase> testCases) where TTestCase : ITestCase =>
            testCases.OrderBy(testCase => testCase.TestMethod.Method.Name == nameof(SyreliaTests.ExitEndsTheProgram))
                .ThenBy(testCase => testCase.TestMethod.Method.Name);
    }
}

using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Newtonsoft.Json.Linq;
using syrelia;

namespace Syrelia.Tests
{
    /// <summary>
    /// The tray app as its Main builds it (Program.CreateContext), running its message loop on a
    /// thread of its own, against the real plug-in host (dotnet host/WtfBox.Net.dll with the shipped
    /// plugins.json) on a free loopback port, under Xvfb (started here when DISPLAY is not set). The
    /// working directory holds ReportDetails.json at the install path the form reads. A newer version
    /// is on offer at start: the update form that holds the start is read, "Do not show again" ticked
    /// and the form closed, and what it showed kept in UpdateFormText.
    /// </summary>
    public sealed class SyreliaFixture : IDisposable
    {
        /// <summary>
        /// A fresh folder per fixture; Dispose deletes it with everything the host and the app
        /// wrote there.
        /// </summary>
        public readonly string Folder = Path.Combine(Path.GetTempPath(), "syrelia-" + Guid.NewGuid().ToString("N"));
        public readonly int Port = FreePort();
        public readonly string HostFolder;
        public readonly string VersionsFolder;
        public readonly string ConfigFile;
        public readonly Thread UiThread;
        public SystrayApplicationContext Context;
        public SynchronizationContext Ui;
        public string UpdateFormText;
        private readonly StringBuilder m_HostOutput = new StringBuilder();
        private readonly Process m_Host;
        private readonly Process m_Xvfb;
        private readonly string m_LatestVersionFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "LatestVersion.json");
        private readonly string m_LatestVersionText;

        public SyreliaFixture()
        {
            HostFolder = Directory.CreateDirectory(Path.Combine(Folder, "host")).FullName;
            VersionsFolder = Directory.CreateDirectory(Path.Combine(Folder, "versions")).FullName;
            ConfigFile = Path.Combine(Folder, "syrelia.json");
            // Only when no display is set; StartXvfb sets DISPLAY for this process, which the
            // forms and the xdotool the tests start then use.
            if (string.IsNullOrEmpty(Environment.GetEnvironmentVariable("DISPLAY")))
                m_Xvfb = StartXvfb();
            // The host must be listening on Port before the app starts, since the app talks to it
            // through the config written next.
            m_Host = StartHost();

            File.WriteAllText(ConfigFile, new JObject
            {
                ["url_prefix_"] = "http://127.0.0.1:", ["port"] = Port.ToString(), ["uri_prefix_"] = "/api/"
            }.ToString());
            // LatestVersion.json beside the tests is shared; its text is kept here and written
            // back in Dispose.
            m_LatestVersionText = File.ReadAllText(m_LatestVersionFile);
            File.WriteAllText(m_LatestVersionFile, new JObject
            {
                ["LatestVersionPath"] = VersionsFolder, ["DoNotShowAgainFile"] = Path.Combine(Folder, "DoNotShowAgain.txt")
            }.ToString());
            // The Windows-style path is not rooted on Unix, so it lands under Folder, which
            // becomes the working directory below.
            var installFolder = Directory.CreateDirectory(Path.Combine(Folder, @"C:\Program Files\Intel\PRINEREL2\Systray")).FullName;
            File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ReportDetails.json"), Path.Combine(installFolder, "ReportDetails.json"));
            Directory.SetCurrentDirectory(Folder);
            // Present only while the app starts, so the start offers 99.1.0; it is deleted once
            // the form is answered.
            var newerVersion = Directory.CreateDirectory(Path.Combine(VersionsFolder, "PRINEREL2G_99.1.0"));

            Exception error = null;
            var started = new ManualResetEventSlim();
            UiThread = new Thread(() =>
            {
                try
                {
                    // Set before the context is built, so everything posted to Ui runs on this
                    // thread's message loop.
                    SynchronizationContext.SetSynchronizationContext(new WindowsFormsSynchronizationContext());
                    Ui = SynchronizationContext.Current;
                    Context = Program.CreateContext(ConfigFile);
                }
                catch (Exception ex)
                {
                    error = ex;
                }

                // Set on failure too, so the constructor learns of the error at once instead of
                // waiting out the minute.
                started.Set();
                if (error == null) Application.Run(Context);
            }) { IsBackground = true };
            // Windows Forms needs a single-threaded apartment, and it must be set before Start.
            UiThread.SetApartmentState(ApartmentState.STA);
            UiThread.Start();
            // Must come before started.Wait: the start does not finish while the update form is
            // open.
            AnswerUpdateForm(started);
            newerVersion.Delete();
            if (!started.Wait(TimeSpan.FromSeconds(60)) || error != null)
                throw new InvalidOperationException("The tray app did not start: " + error);
        }

        public string ApiUri => $"http://127.0.0.1:{Port}/api/";

        public string HostOutput
        {
            get { lock (m_HostOutput) return m_HostOutput.ToString(); }
        }

        /// <summary>
        /// Runs the function on the tray app's thread and gives back its result or its exception; a
        /// thread that does not answer within a minute is an error.
        /// </summary>
        public T OnUi<T>(Func<T> function)
        {
            // Must not be called on the tray app's thread: the posted work could not run until
            // this wait ended, so it would time out.
            T result = default(T);
            Exception error = null;
            var done = new ManualResetEventSlim();
            Ui.Post(_ =>
            {
                try
                {
                    result = function();
                }
                catch (Exception ex)
                {
                    error = ex;
                }
                finally
                {
                    done.Set();
                }
            }, null);
            // Waiting on the event also makes result and error, written on the other thread,
            // visible here.
            if (!done.Wait(TimeSpan.FromSeconds(60))) throw new TimeoutException("The tray app's thread does not answer.");
            if (error != null) throw error;
            return result;
        }

        public List<Form> OpenForms() => OnUi(() => Application.OpenForms.Cast<Form>().ToList());

        public static void WaitFor(Func<bool> condition, string what, int seconds = 30)
        {
            // The condition is tried at least once, then every 200 ms until the deadline.
            var end = DateTime.UtcNow.AddSeconds(seconds);
            while (!condition())
            {
                if (DateTime.UtcNow > end) throw new TimeoutException("Waited in vain for " + what);
                Thread.Sleep(200);
            }
        }

        public void Dispose()
        {
            // After ExitEndsTheProgram the thread is gone and nothing is posted.
            if (UiThread.IsAlive)
            {
                // The icon is hidden first so it does not stay in the tray after the loop ends.
                Ui.Post(_ =>
                {
                    Context.notifyIcon.Visible = false;
                    Application.ExitThread();
                }, null);
                UiThread.Join(10000);
            }

            File.WriteAllText(m_LatestVersionFile, m_LatestVersionText);
            Stop(m_Host);
            Stop(m_Xvfb);
            // Leaves Folder before deleting it, as it is the working directory.
            Directory.SetCurrentDirectory(AppDomain.CurrentDomain.BaseDirectory);
            // A file still held open must not fail the run; the folder is then left behind.
            try
            {
                Directory.Delete(Folder, true);
            }
            catch (IOException)
            {
            }
        }

        private void AnswerUpdateForm(ManualResetEventSlim started)
        {
            Form form = null;
            // Searched from this thread; if started is set first, no form was shown and form stays
            // null.
            WaitFor(() => started.IsSet ||
                (form = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.GetType().Name == "UpdateVersionForm" && f.Visible)) != null,
                "the update form");
            if (form == null) return;
            UpdateFormText = OnUi(() => string.Join(" ", form.Controls.Cast<Control>().Select(c => c.Text)));
            OnUi(() =>
            {
                form.Controls.OfType<CheckBox>().Single().Checked = true;
                form.Controls.OfType<Button>().Single().PerformClick();
                return 0;
            });
        }

        private Process StartHost()
        {
            var hostDir = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "host");
            var wtf = JObject.Parse(File.ReadAllText(Path.Combine(hostDir, "wtf.json")));
            // A copy of the shipped wtf.json with only the gateway port changed.
            wtf["gateway"]["port"] = Port.ToString();
            File.WriteAllText(Path.Combine(HostFolder, "wtf.json"), wtf.ToString());
            var started = new ManualResetEventSlim();
            // DOTNET_HOST_PATH, when the test runner sets it, names the dotnet executable, else
            // dotnet is looked up on PATH. Working in HostFolder puts the host's logs, collected
            // and state files where the tests read them.
            var host = new Process
            {
                StartInfo = new ProcessStartInfo(Environment.GetEnvironmentVariable("DOTNET_HOST_PATH") ?? "dotnet",
                    $"\"{Path.Combine(hostDir, "WtfBox.Net.dll")}\" \"{Path.Combine(HostFolder, "wtf.json")}\" \"{Path.Combine(hostDir, "plugins.json")}\"")
                {
                    WorkingDirectory = HostFolder,
                    UseShellExecute = false,
                    RedirectStandardOutput = true,
                    RedirectStandardError = true
                }
            };
            // Both streams feed HostOutput for the timeout message; e.Data is null at end of
            // stream, hence the ?. check.
            DataReceivedEventHandler onOutput = (sender, e) =>
            {
                lock (m_HostOutput) m_HostOutput.AppendLine(e.Data);
                if (e.Data?.StartsWith("WtfBox.Net started") == true) started.Set();
            };
            host.OutputDataReceived += onOutput;
            host.ErrorDataReceived += onOutput;
            host.Start();
            host.BeginOutputReadLine();
            host.BeginErrorReadLine();
            if (!started.Wait(TimeSpan.FromSeconds(60)))
                throw new TimeoutException("The host did not start:\n" + HostOutput);
            return host;
        }

        /// <summary>
        /// Xvfb on a display it picks itself (-displayfd), which it writes to its output once ready.
        /// </summary>
        private static Process StartXvfb()
        {
            // -displayfd 1 makes Xvfb write the display number it chose to stdout once it is
            // ready.
            var xvfb = Process.Start(new ProcessStartInfo("Xvfb", "-displayfd 1 -nolisten tcp -screen 0 1280x1024x24")
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true
            });
            // Stderr is drained so a full pipe cannot stall Xvfb.
            xvfb.BeginErrorReadLine();
            // Blocks until that number arrives; an empty read means Xvfb ended first.
            var display = xvfb.StandardOutput.ReadLine();
            if (string.IsNullOrEmpty(display)) throw new InvalidOperationException("Xvfb did not start.");
            Environment.SetEnvironmentVariable("DISPLAY", ":" + display.Trim());
            return xvfb;
        }

        private static void Stop(Process process)
        {
            if (process == null) return;
            try
            {
                // Kill throws InvalidOperationException when the process is already gone; that is
                // ignored.
                if (!process.HasExited) process.Kill();
                process.WaitForExit(10000);
            }
            catch (InvalidOperationException)
            {
            }
        }

        private static int FreePort()
        {
            // Port 0 lets the system pick a free loopback port, released at once for the host to
            // bind.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }
    }
}

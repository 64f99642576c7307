using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.IO.Ports;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using Xunit;
using Sensor = UltrasonicSensor.UltrasonicSensor;

namespace Devices.Tests
{
    /// <summary>
    /// UltrasonicSensor against the microcontroller stand-in (stubs/UltrasonicMcu) on a
    /// pseudo-terminal linked as COM&lt;n&gt; in the working folder. The WMI search of
    /// IsUltrasonicInstalled is Windows-only, so the port is opened by the set-up it then runs.
    /// </summary>
    public class UltrasonicTests : IDisposable
    {
        private static int s_NextCom = 40;
        private readonly string m_Samples = Path.Combine(Path.GetTempPath(), $"samples-{Guid.NewGuid():N}.bin");
        private readonly byte[] m_Measurement = new byte[10 * 8];
        private Process m_Mcu;
        private string m_Link;

        public UltrasonicTests()
        {
            new Random(3).NextBytes(m_Measurement);
            File.WriteAllBytes(m_Samples, m_Measurement);
        }

        public void Dispose()
        {
            if (m_Mcu != null && !m_Mcu.HasExited)
            {
                m_Mcu.Kill();
                m_Mcu.WaitForExit(5000);
                File.Delete(m_Link);
            }

            File.Delete(m_Samples);
        }

        private static SerialPort Port => (SerialPort)typeof(Sensor).GetField("MicroController", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);

        /// <summary>
        /// Starts a stand-in answering with the given version, and opens it as IsUltrasonicInstalled
        /// does with the port it found.
        /// </summary>
        private void Connect(string version)
        {
            if (m_Mcu != null)
            {
                m_Mcu.Kill();
                File.Delete(m_Link);
            }

            var com = "COM" + s_NextCom++;
            m_Link = Path.GetFullPath(com);
            var mcu = Path.Combine(FindRepositoryFolder(), "stubs", "UltrasonicMcu", "out", "ultrasonic-mcu");
            m_Mcu = Process.Start(new ProcessStartInfo(mcu) { ArgumentList = { com, m_Samples, version }, RedirectStandardOutput = true });
            Assert.True(m_Mcu.StandardOutput.ReadLineAsync().Wait(10000), "the stand-in did not start");

            Port.Close();
            Call(() =>
            {
                typeof(Sensor).GetMethod("Setup", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, new object[] { com, 921600 });
                return 0;
            });
            // The code's 10 ms write timeout is for the device's own UART; a pseudo-terminal on a
            // loaded test machine may take longer to accept a write.
            Port.WriteTimeout = 2000;
        }

        private static int Call(Func<int> job)
        {
            var task = Task.Run(job);
            Assert.True(task.Wait(10000), "no answer from the sensor");
            return task.Result;
        }

        private static string FindRepositoryFolder()
        {
            var folder = new DirectoryInfo(AppContext.BaseDirectory);
            while (folder != null && !Directory.Exists(Path.Combine(folder.FullName, "stubs", "UltrasonicMcu")))
            {
                folder = folder.Parent;
            }

            return folder?.FullName ?? throw new DirectoryNotFoundException("stubs/UltrasonicMcu");
        }

        [Fact]
        public void IsUltrasonicInstalled_OpensTheFoundPortForTheSensor()
        {
            if (!OperatingSystem.IsWindows())
            {
                Assert.Throws<PlatformNotSupportedException>(() => Sensor.IsUltrasonicInstalled());
            }

            Connect("3.0");
            Assert.True(Port.IsOpen);
            Assert.Equal((921600, 8, Parity.None, StopBits.One, true, false),
                (Port.BaudRate, Port.DataBits, Port.Parity, Port.StopBits, Port.DtrEnable, Port.RtsEnable));
        }

        [Fact]
        public void UltrasonicStart_ChecksTheVersionAndResets()
        {
            Connect("3.0");
            Assert.Equal(0, Call(Sensor.UltrasonicStart));

            Connect("2.5");
            Assert.Equal(2, Call(Sensor.UltrasonicStart));
        }

        [Fact]
        public void UltrasonicStart_ReadsTheVersionUnderACommaCulture()
        {
            var culture = CultureInfo.CurrentCulture;
            CultureInfo.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                Connect("2.5");
                Assert.Equal(2, Call(Sensor.UltrasonicStart));
            }
            finally
            {
                CultureInfo.CurrentCulture = culture;
            }
        }

        [Fact]
        public void Setup_ReopensTheSamePortOnceClosed()
        {
            Connect("3.0");
            Port.Close();
            typeof(Sensor).GetMethod("Setup", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, new object[] { Port.PortName, 921600 });
            Assert.True(Port.IsOpen);
        }

        [Fact]
        public void GetSizeThenGetData_ReturnTheMeasurement()
        {
            Connect("3.0");
            Assert.Equal(10, Call(Sensor.GetSize));

            var data = IntPtr.Zero;
            Assert.Equal(0, Call(() => Sensor.GetData(ref data)));
            var bytes = new byte[m_Measurement.Length];
            Marshal.Copy(data, bytes, 0, bytes.Length);
            Marshal.FreeHGlobal(data);
            Assert.Equal(m_Measurement, bytes);
        }

        [Fact]
        public void UltrasonicStop_AbortsTheMeasuring()
        {
            Connect("3.0");
            Assert.Equal(0, Call(Sensor.UltrasonicStop));
        }

        [Fact]
        public void UltrasonicStop_FailsWhenTheSensorDoesNotReply()
        {
            Connect("3.0");
            Process.Start("kill", $"-STOP {m_Mcu.Id}").WaitForExit();
            Assert.Equal(4, Call(Sensor.UltrasonicStop));
        }
    }
}

using System;
using System.ComponentModel;
using System.IO;
using Mvc.Core.API.Core.Container;
using Mvc.Core.Implementation.Container;
using SVP.Core.API.Contracts;
using Xunit;

// The type cache of Mvc.Core and the serial port of UltrasonicSensor are process-wide.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Devices.Tests
{
    /// <summary>
    /// SVP.Core through Mvc.Core's container, against the FTD2XX_NET stand-in (stubs/FTD2XX_NET),
    /// whose board is attached while SVP_DBGI_CAPTURE_FILE names its capture file.
    /// </summary>
    public class SvpTests : IDisposable
    {
        private const string Bonsai = "Bonsai";
        private readonly string m_Folder = Path.Combine(Path.GetTempPath(), "svp-" + Guid.NewGuid().ToString("N"));
        private readonly IMvcItemContainer m_Container = MvcItemContainer.CreateNew();
        /// <summary>
        /// 1500 bytes are 375 four-byte words, which OutputDBGI writes one per line and reports as
        /// WritePointer=0x00000177 (375).
        /// </summary>
        private readonly byte[] m_Capture = new byte[1500];

        public SvpTests()
        {
            Directory.CreateDirectory(m_Folder);
            // A fixed seed keeps the capture the same on every run.
            new Random(7).NextBytes(m_Capture);
            var captureFile = Path.Combine(m_Folder, "capture.bin");
            File.WriteAllBytes(captureFile, m_Capture);
            // The board stays attached from here until Dispose or a test clears the variable. The
            // variable is process-wide, so each test's constructor sets it again.
            Environment.SetEnvironmentVariable("SVP_DBGI_CAPTURE_FILE", captureFile);
        }

        public void Dispose()
        {
            // Cleared so that nothing run later in the process finds a board attached.
            Environment.SetEnvironmentVariable("SVP_DBGI_CAPTURE_FILE", null);
            m_Container.Dispose();
            Directory.Delete(m_Folder, true);
        }

        private ISVPControlProvider ControlProvider => m_Container.GetModelItem<ISVPControlProvider>("SVPControlProvider");

        [Fact]
        public void ReadDbgi_ReturnsTheCaptureThatConfigureDbgiArmed()
        {
            // Before ConfigureDBGI arms a capture, reading gives null, not an empty array.
            Assert.Null(ControlProvider.ReadDBGI(Bonsai));

            ControlProvider.ConfigureDBGI(Bonsai);
            Assert.Equal(m_Capture, ControlProvider.ReadDBGI(Bonsai));

            // The FIFO was drained by the read.
            Assert.Null(ControlProvider.ReadDBGI(Bonsai));
        }

        [Fact]
        public void OutputDbgi_WritesTheCaptureAsOneWordPerLine()
        {
            ControlProvider.ConfigureDBGI(Bonsai);
            ControlProvider.ReadDBGI(Bonsai);
            var path = Path.Combine(m_Folder, "out", "dbgi.txt");

            // The folder is then shown with Explorer.exe, which only Windows has.
            var error = Record.Exception(() => ControlProvider.OutputDBGI(path));
            Assert.True(error == null || error is Win32Exception, error?.ToString());

            var lines = File.ReadAllLines(path);
            Assert.Equal(new[] { "WritePointer=0x00000177", "WrapCount=0x00000000", "HwType=0x00000037", "TriggerReason=6050", "" }, lines[..5]);
            // 5 header lines (four fields and a blank line), then 1500 / 4 = 375 word lines.
            Assert.Equal(5 + 375, lines.Length);
            // The last line is the word at 1496 = 1500 - 4, in eight hex digits.
            Assert.Equal("0x" + BitConverter.ToUInt32(m_Capture, 1496).ToString("X8"), lines[^1]);
        }

        [Fact]
        public void WriteMemoryThenReadMemory_GivesTheBytesBack()
        {
            var model = m_Container.GetModelItem<ISVPModel>("SVPModel");
            Assert.True(model.OpenDevice(Bonsai));
            try
            {
                var block = new byte[] { 1, 2, 3, 4, 5, 6, 7, 8 };
                Assert.True(model.WriteMemory(0x4000, 8, block, Bonsai));
                // This one-byte write inside the block replaces only the third byte.
                Assert.True(model.WriteMemory(0x4002, 1, new byte[] { 0xEE }, Bonsai));

                var read = new byte[8];
                Assert.True(model.ReadMemory(0x4000, 8, read, Bonsai));
                Assert.Equal(new byte[] { 1, 2, 0xEE, 4, 5, 6, 7, 8 }, read);
                var register = new byte[1];
                Assert.True(model.ReadMemory(0x4007, 1, register, Bonsai));
                // A one-byte read at 0x4007 returns the block's last byte.
                Assert.Equal(8, register[0]);
            }
            finally
            {
                // Closed in finally so that the device is released even when an assertion fails.
                model.CloseDevice(Bonsai);
            }
        }

        [Fact]
        public void NoBoard_GivesNoCaptureAndFailedMemoryAccess()
        {
            // Detaches the board for this test only; the constructor of the next test sets the
            // variable again.
            Environment.SetEnvironmentVariable("SVP_DBGI_CAPTURE_FILE", null);
            var model = m_Container.GetModelItem<ISVPModel>("SVPModel");

            Assert.False(model.OpenDevice(Bonsai));
            Assert.False(model.ReadMemory(0x4000, 4, new byte[4], Bonsai));
            ControlProvider.ConfigureDBGI(Bonsai);
            Assert.Null(ControlProvider.ReadDBGI(Bonsai));
        }
    }
}

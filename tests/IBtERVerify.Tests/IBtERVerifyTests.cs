using System;
using System.IO;
using Intel.Bluetooth;
using iBtERVerify;
using Xunit;

namespace IBtERVerify.Tests
{
    /// <summary>
    /// The parts of the checker that run without Windows: its start up to the administrator check,
    /// and the argument rules. One class, because the tests redirect the console.
    /// </summary>
    public class IBtERVerifyTests
    {
        /// <summary>
        /// Console.Out is process-wide, so all redirecting tests stay in this one class; xUnit does
        /// not run them in parallel. The finally restores the console even when the action throws.
        /// </summary>
        private static string Capture(Action action)
        {
            var original = Console.Out;
            var writer = new StringWriter();
            Console.SetOut(writer);
            try
            {
                action();
            }
            finally
            {
                Console.SetOut(original);
            }
            return writer.ToString();
        }

        [Fact]
        public void StartLogsTheHeaderAndRefusesWithoutAdministrator()
        {
            // The log file keeps growing across runs, so only the text after its present length
            // belongs to this run.
            long logLength = File.Exists(Utils.LogFilePath) ? new FileInfo(Utils.LogFilePath).Length : 0;

            // Even -h is refused: the administrator check comes before the arguments are read.
            var console = Capture(() => typeof(Program).Assembly.EntryPoint.Invoke(null, new object[] { new[] { "-h" } }));

            // The message is matched exactly, with both dots.
            Assert.Equal("Need administrator privileges to run the application.." + Environment.NewLine, console);
            string log;
            // Opened with ReadWrite sharing, so the read works while the logger may still hold the
            // file open.
            using (var stream = new FileStream(Utils.LogFilePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                stream.Seek(logLength, SeekOrigin.Begin);
                log = new StreamReader(stream).ReadToEnd();
            }
            var lines = log.Split(Environment.NewLine, StringSplitOptions.RemoveEmptyEntries);
            Assert.EndsWith(" *******************ibterverify Entry****************", lines[0]);
            Assert.EndsWith(" ibterverify Version: " + Program.GetAssemblyFileVersion(), lines[1]);
            Assert.EndsWith(" Admin privilege check failed", lines[2]);
        }

        [Fact]
        public void UsageIsShownForHelpSwitchOrNoArguments()
        {
            // No arguments at all also count as asking for help.
            Assert.True(Program.IsHelpOn(new string[0]));
            Assert.True(Program.IsHelpOn(new[] { "-p", "-h" }));
            Assert.False(Program.IsHelpOn(new[] { "-p", "-t" }));
            // Only "-h" switches help on; "-help" does not.
            Assert.False(Program.IsHelpOn(new[] { "-help" }));
        }

        [Fact]
        public void EachActionIsFoundWhereverItIsTyped()
        {
            // The switches are found in any order, and the "2" after -c is not taken as a switch.
            var args = new[] { "-r", "-c", "2", "-t", "-v", "-q", "-p" };

            Assert.True(Program.IsProductResetTest(args));
            Assert.True(Program.IsConfigureReset(args));
            Assert.True(Program.IsTest(args));
            Assert.True(Program.IsVerboseOn(args));
            Assert.True(Program.IsQueryReset(args));
            Assert.True(Program.IsProbe(args));
            var other = new[] { "-b" };
            Assert.False(Program.IsProbe(other) || Program.IsQueryReset(other) || Program.IsConfigureReset(other)
                         || Program.IsTest(other) || Program.IsProductResetTest(other) || Program.IsVerboseOn(other));
            // -b prints the version and lets the run go on.
            Assert.Equal("ibterverify Version: " + Program.GetAssemblyFileVersion() + Environment.NewLine,
                Capture(() => Program.PrintVersion(other)));
            // Without -b nothing is printed.
            Assert.Equal("", Capture(() => Program.PrintVersion(args)));
        }
    }
}

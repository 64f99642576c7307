using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Newtonsoft.Json.Linq;
using Xunit;

namespace WtfHost.Tests
{
    /// <summary>
    /// The host as its command starts it, with the shipped plug-ins (db stand-in, pcwservice,
    /// pcwrtservice), answering over HTTP.
    /// </summary>
    public class HostTests : IClassFixture<HostProcess>
    {
        private readonly HostProcess m_Host;

        public HostTests(HostProcess host) => m_Host = host;

        [Fact]
        public void AnswersEveryPluginAndReportsUnknownRoutesAndFailuresAsErrors()
        {
            var guid = m_Host.Post("pcwservice/guid");
            Assert.Equal(HttpStatusCode.OK, guid.status);
            Assert.True(Guid.TryParse(guid.body, out _), guid.body);
            var count = m_Host.Post("pcwrtservice/count_rt_sessions");
            Assert.Equal("0", (string)JObject.Parse(count.body)["Message"]);
            var db = m_Host.Post("db/get", "{\"key\":\"temp_output_path\"}");
            Assert.Equal((HttpStatusCode.OK, Path.Combine(m_Host.Folder, "out")), db);

            Assert.Equal(HttpStatusCode.NotFound, m_Host.Post("nosuchservice/get").status);
            Assert.Equal(HttpStatusCode.NotFound, m_Host.Post("pcwservice/nosuchendpoint").status);
            var failed = m_Host.Post("db/get", "{\"key\":\"nosuchkey\"}");
            Assert.Equal(HttpStatusCode.InternalServerError, failed.status);
            Assert.Contains("nosuchkey", failed.body);
            Assert.Equal(HttpStatusCode.OK, m_Host.Post("pcwservice/guid").status);
        }

        [Fact]
        public void PcwServiceTakesItsOutputFolderFromDbByName()
        {
            // Right after the start, before any configure: trace_stop copies the newest .pcw of its
            // data folder (here one left by an earlier run) to stopFolder + '\' + name.
            using var host = new HostProcess();
            Directory.CreateDirectory(Path.Combine(host.Folder, "out"));
            File.WriteAllText(Path.Combine(host.Folder, "out", "prinerel-pcw-left.pcw"), "Name, Timestamp");
            host.Call("pcwservice/trace_stop", new JObject { ["stopFolder"] = Path.Combine(host.Folder, "kept") }.ToString());
            Assert.True(File.Exists(Path.Combine(host.Folder, "kept\\prinerel-pcw-left.pcw")), host.OutputText);
        }

        [Fact]
        public void PcwSessionsRestartAfterStopTakeNewCountersAndStopAll()
        {
            string Session(string category) =>
                $"{{\"counters\":[{{\"Category\":\"{category}\",\"Counter\":\"1\"}},{{\"Category\":\"{category}\",\"Counter\":\"2\"}}],\"samplingInterval\":500,\"is_enabled\":true}}";
            Assert.True((bool)JObject.Parse(m_Host.Call("pcwservice/start_session", Session("A")))["Result"]);
            // As many counters at the same interval, but other ones: taken while collecting.
            m_Host.Call("pcwservice/configure", Session("B"));
            Assert.Equal("B", (string)JArray.Parse(m_Host.Call("pcwservice/active_counters"))[1]["Category"]);
            Assert.Equal("Success", (string)JObject.Parse(m_Host.Call("pcwservice/stop_session"))["Message"]);
            // Started again after its stop, the session collects into a new file.
            m_Host.Call("pcwservice/start_session", Session("B"));
            m_Host.Call("pcwservice/stop_session");
            var files = Directory.GetFiles(Path.Combine(m_Host.Folder, "out"), "prinerel-pcw-*.pcw");
            Assert.Equal(3, files.Length);
            Assert.All(files, file => Assert.StartsWith("Name, Timestamp", File.ReadAllText(file)));
            Assert.True((bool)JObject.Parse(m_Host.Call("pcwrtservice/stop_all_rt_sessions"))["Result"]);
        }

        [Fact]
        public void PcwSessionTicksSkipTheCountersThatCouldNotBeCreated()
        {
            // Performance counters only throw here, so the session's counter is never created.
            using var host = new HostProcess();
            host.Call("pcwservice/start_session",
                "{\"counters\":[{\"Category\":\"C\",\"Counter\":\"N\"}],\"samplingInterval\":500,\"is_enabled\":true}");
            Thread.Sleep(1500);
            host.Call("pcwservice/stop_session");
            Assert.DoesNotContain("KeyNotFoundException", host.OutputText);
        }

        /// <summary>
        /// Performance counters only throw here, so each endpoint answers with the code's own error
        /// or empty result.
        /// </summary>
        [Theory]
        [InlineData("pcwservice/category", "", "\"Result\":false,\"Message\":\"Error: Cannot read counters\"")]
        [InlineData("pcwservice/Instances", "Processor", "{}")]
        [InlineData("pcwservice/counter", "Processor", "{}")]
        [InlineData("pcwservice/configure", "{\"counters\":[{\"Category\":\"C\",\"Counter\":\"N\"}],\"is_enabled\":false}", "[{\"Active\":false,\"Category\":\"C\",\"Counter\":\"N\",\"Instance\":null}]")]
        [InlineData("pcwservice/config", "{\"is_enabled\":false,\"config\":{\"pcw_config\":{\"counters\":[]}}}", "")]
        [InlineData("pcwservice/user_set_preset", "{\"is_enabled\":false,\"is_custom\":false}", "\"Result\":true,\"Message\":\"Success\"")]
        [InlineData("pcwrtservice/start_rt_session", "[{\"samplingInterval\":100,\"counter\":{\"Category\":\"Processor\",\"Counter\":\"x\"}}]", "\"Result\":false,\"Message\":\"Performance Counters are not supported on this platform.\"")]
        [InlineData("pcwrtservice/get_samples_rt", "{\"session_id\":1}", "[]")]
        [InlineData("pcwrtservice/stop_rt_session", "{\"session_id\":1}", "\"Message\":\"Failed get counters,session id 1 entry not exist\"")]
        public void PcwEndpointsAnswerThroughTheHost(string route, string body, string expected)
        {
            var answer = m_Host.Post(route, body);
            Assert.Equal(HttpStatusCode.OK, answer.status);
            Assert.Contains(expected, answer.body);
        }
    }

    public class HostStopTests
    {
        [Fact]
        public void CtrlCDisposesThePluginsStopsTheGatewayAndEndsTheProcess()
        {
            using var host = new HostProcess();
            Assert.Equal(HttpStatusCode.OK, host.Post("pcwservice/start_session",
                "{\"counters\":[{\"Category\":\"C\",\"Counter\":\"N\"}],\"is_enabled\":true}").status);

            Assert.True(host.StopWithCtrlC(TimeSpan.FromSeconds(30)), host.OutputText);
            Assert.Equal(0, host.Process.ExitCode);
            // PcwService.Dispose closes the .pcw file it had open.
            Assert.Contains("Closing " + Path.Combine(host.Folder, "out"), host.OutputText);
            Assert.Throws<SocketException>(() => new TcpClient().Connect(IPAddress.Loopback, host.Port));
        }
    }
}

using System;
using System.Collections.Generic;
using System.Formats.Tar;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Threading;
using Artifactory.Stub;
using Newtonsoft.Json.Linq;
using WtfHost.Tests;
using Xunit;

namespace DebugDataParser.Tests
{
    /// <summary>
    /// The debug-data parser plug-in (005) in the running host, driven over HTTP and through the
    /// events the HostServices stand-in publishes, with the WLAN adapter stand-in describing the
    /// device and the Artifactory stand-in serving its DevTrace.
    /// </summary>
    public sealed class ParserServiceTests : IDisposable
    {
        /// <summary>
        /// A folder per test instance, removed in Dispose with the artifacts and the parser's db.
        /// </summary>
        private readonly string m_Folder = Directory.CreateTempSubdirectory("parserservice").FullName;
        private readonly ArtifactoryServer m_Artifactory;
        private readonly Dictionary<string, string> m_Environment;

        public ParserServiceTests()
        {
            var artifacts = Path.Combine(m_Folder, "artifacts");
            // The artifact is stored under the hardware token, so the host must find it by what
            // the device or dump reports.
            AddDevTraceArtifact(Path.Combine(artifacts, "wcd-binaries-local", "b", DebugData.HwToken,
                "upload_official_pack_DEV_TRACE_ALL_DBG_FILES", "trace.tgz"));
            m_Artifactory = new ArtifactoryServer(artifacts, HostProcess.FreePort());
            m_Artifactory.Start();
            var device = Path.Combine(m_Folder, "wlanapi-device.txt");
            File.WriteAllText(device, DebugData.WlanDevice);
            m_Environment = new Dictionary<string, string>
            {
                ["ARTIFACTORY_URL"] = m_Artifactory.BaseUrl,
                ["WLANAPI_DEVICE_FILE"] = device
            };
        }

        public void Dispose()
        {
            m_Artifactory.Dispose();
            Directory.Delete(m_Folder, true);
        }

        /// <summary>
        /// The host's temp folder lands here because TMPDIR is m_Folder.
        /// </summary>
        private string TempFolder => Path.Combine(m_Folder, "PRINEREL2G", "Temp");

        /// <summary>
        /// Named by token and build tag, here HwC-Jacket-B0-RfA-D0_a1b2c3.
        /// </summary>
        private string DevTraceFolder => Path.Combine(TempFolder, DebugData.HwToken + "_" + DebugData.BuildTag);

        private static void AddDevTraceArtifact(string path)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            // trace.yaml comes last: once it is complete, the download is.
            using (var gzip = new GZipStream(File.Create(path), CompressionLevel.Fastest))
            using (var tar = new TarWriter(gzip, TarEntryFormat.Ustar))
            {
                foreach (var (name, text) in new[] { ("inc/regs.h", "#define R 1\n"), ("trace.yaml", DebugData.DevTrace) })
                    tar.WriteEntry(new UstarTarEntry(TarEntryType.RegularFile, name) { DataStream = new MemoryStream(Encoding.ASCII.GetBytes(text)) });
            }
            // The properties carry the same build tag that the dump and the device report.
            File.WriteAllText(path + ".properties", "FW_SHA1=" + DebugData.BuildTag + "\n");
        }

        /// <summary>
        /// The host working in m_Folder, which is also its temp folder (TMPDIR), so the parser's db and
        /// downloads land in it; the WLAN adapter and Artifactory stand-ins are named through the environment.
        /// </summary>
        private HostProcess StartHost() => new HostProcess(m_Folder, prepare: (folder, environment) =>
        {
            environment["TMPDIR"] = folder;
            foreach (var variable in m_Environment)
                environment[variable.Key] = variable.Value;
        });

        /// <summary>
        /// Publishes an event through the HostServices stand-in.
        /// </summary>
        private static void Publish(HostProcess host, string channel, object data) =>
            host.Call("events/publish", new JObject { ["channel"] = channel, ["data"] = JToken.FromObject(data) }.ToString());

        /// <summary>
        /// Waits until the condition holds (events are handled on the thread pool).
        /// </summary>
        private static void WaitFor(HostProcess host, Func<bool> condition, string what)
        {
            // The host's output goes into the message, so a timeout shows what the host was doing.
            if (!SpinWait.SpinUntil(condition, TimeSpan.FromSeconds(30)))
                throw new TimeoutException($"No {what}:\n{host.OutputText}");
        }

        private string DebugFolder(string name, params string[] files)
        {
            var folder = Directory.CreateDirectory(Path.Combine(m_Folder, "logs", name)).FullName;
            DebugData.WriteFiles(folder, files);
            return folder;
        }

        private static JToken FindDevTrace(HostProcess host, string folder) => JToken.Parse(host.Call("ValvoTixParserService/FindDevTrace", folder));

        private static void InitDevice(HostProcess host, string devTraceFolder)
        {
            Publish(host, "/device/init", new JObject());
            // Polls until trace.yaml holds its full text; since it is the last entry, the whole
            // download is then done.
            WaitFor(host, () => ReadText(Path.Combine(devTraceFolder, "trace.yaml")) == DebugData.DevTrace, "DevTrace download");
        }

        private static string ReadText(string path)
        {
            try
            {
                return File.ReadAllText(path);
            }
            catch (IOException)
            {
                // A missing folder or file, or one still being written, reads as null, so the wait
                // keeps polling.
                return null;
            }
        }

        private static void ParseFolder(HostProcess host, string folder, bool isWifiOnly) =>
            host.Call("ValvoTixParserService/ParseDebugDataDirectory", JToken.FromObject(new { DebugDataFolder = folder, IsWifiOnly = isWifiOnly }).ToString());

        private static void AnnounceFolder(HostProcess host, string folder)
        {
            Publish(host, "debug_folder_created", folder);
            // The folder is recorded only once FindDevTrace reports success for it.
            WaitFor(host, () => FindDevTrace(host, folder)["Result"].Value<bool>(), "DevTrace of " + folder);
        }

        private static List<JToken> WaitForWs(HostProcess host, string type, int count)
        {
            List<JToken> notifications = null;
            // events/ws returns every notification so far, so each poll counts from the start.
            WaitFor(host, () => (notifications = JArray.Parse(host.Call("events/ws")).Select(n => n["Data"]).ToList())
                .Count(n => (string)n["NotificationType"] == type) >= count, type + " notification");
            return notifications;
        }

        [Fact]
        public void DeviceInitDownloadsTheDevTraceOfTheDevicesFirmware()
        {
            using var host = StartHost();

            InitDevice(host, DevTraceFolder);

            // inc/regs.h lands at the top of the folder, not under inc.
            Assert.True(File.Exists(Path.Combine(DevTraceFolder, "regs.h")));
        }

        [Fact]
        public void DebugFolderCreatedRecordsTheFolderWithTheDevTraceNamedByItsDump()
        {
            using var host = StartHost();
            var folder = DebugFolder("dump", DebugData.DumpName);

            // No device was initialised: the dump's software info names the DevTrace to download.
            AnnounceFolder(host, folder);

            Assert.Equal(DevTraceFolder, (string)FindDevTrace(host, folder)["Data"]);
            Assert.True(File.Exists(Path.Combine(DevTraceFolder, "trace.yaml")));
            var parsed = JToken.Parse(host.Call("ValvoTixParserService/HasDebugFolderParsed", folder));
            // Announcing a folder records it but does not parse it.
            Assert.False((bool)parsed["Data"]);
        }

        [Fact]
        public void ParseDebugDataDirectoryWritesEachFilesOutputAndNotifiesOnWs()
        {
            using var host = StartHost();
            InitDevice(host, DevTraceFolder);
            var folder = DebugFolder("all", DebugData.DumpName, "trace.etl", "system.evtx", "top.bin");
            AnnounceFolder(host, folder);

            ParseFolder(host, folder, false);

            // Each notification reaches the stand-in on its own thread, so they may come in any order.
            WaitForWs(host, "Success", 1);
            // One Info notification for each output written.
            var notifications = WaitForWs(host, "Info", 4);
            Assert.Equal($"Successfully parsed {folder} directory.", (string)notifications.Single(n => (string)n["NotificationType"] == "Success")["NotificationData"]);
            Assert.All(notifications, n => Assert.Equal("ValvoTixParserService_Notification", (string)n["NotificationMessage"]));
            var outputs = new[] { DebugData.DumpOutputFolder, DebugData.EtlOutputFolder, "system.txt", "top" }.Select(name => Path.Combine(folder, name));
            Assert.Equal(outputs.OrderBy(p => p), notifications.Where(n => (string)n["NotificationType"] == "Info").Select(n => (string)n["NotificationData"]).OrderBy(p => p));
            Assert.True(File.Exists(Path.Combine(folder, DebugData.DumpOutputFolder, "mem.lst")));
            Assert.True(File.Exists(Path.Combine(folder, DebugData.EtlOutputFolder, "dump_info.lst")));
            Assert.Contains("EVT_TEST", File.ReadAllText(Path.Combine(folder, "top", "top_top_trace.txt")));
            Assert.True((bool)JToken.Parse(host.Call("ValvoTixParserService/HasDebugFolderParsed", folder))["Data"]);
        }

        [Fact]
        public void ManualDevTraceReplacesTheDownloadedOneUntilClearedAndTheCacheOutlivesARestart()
        {
            var folder = DebugFolder("manual");
            // The parser's db, where the DevTrace cache is saved.
            var db = Path.Combine(m_Folder, "PRINEREL2G", "Db", "parser.db");
            string manualFolder;
            using (var host = StartHost())
            {
                InitDevice(host, DevTraceFolder);
                AnnounceFolder(host, folder);
                Assert.Equal(DevTraceFolder, (string)FindDevTrace(host, folder)["Data"]);
                // SetDevTraceFiles takes names relative to the temp folder.
                File.WriteAllText(Path.Combine(TempFolder, "manual.yaml"), DebugData.DevTrace);

                var set = JToken.Parse(host.Call("ValvoTixParserService/SetDevTraceFiles", JToken.FromObject(new[] { "manual.yaml" }).ToString()));

                Assert.True((bool)set["Result"]);
                manualFolder = (string)set["Data"];
                Assert.True(File.Exists(Path.Combine(manualFolder, "manual.yaml")));
                Assert.Equal(manualFolder, (string)FindDevTrace(host, folder)["Data"]);
                // The redirect is saved too, not only made in memory.
                Assert.Contains(manualFolder, File.ReadAllText(db));

                Assert.True((bool)JToken.Parse(host.Call("ValvoTixParserService/ClearManualDevTraceData"))["Result"]);
                // Clearing deletes the manual copy as well as the redirect.
                Assert.False(Directory.Exists(manualFolder));
                Assert.Equal(DevTraceFolder, (string)FindDevTrace(host, folder)["Data"]);
                Assert.DoesNotContain(manualFolder, File.ReadAllText(db));
            }

            using (var host = StartHost())
            {
                // After a restart the folder's DevTrace is read back from the db.
                Assert.Equal(DevTraceFolder, (string)FindDevTrace(host, folder)["Data"]);

                Publish(host, "debug_data_cleared", new JObject());

                // The cache is emptied before it is saved, so the file is waited for too.
                WaitFor(host, () => !FindDevTrace(host, folder)["Result"].Value<bool>() && File.ReadAllText(db) == "[]", "cleared cache");
                Assert.Equal("[]", File.ReadAllText(db));
            }
        }

        [Fact]
        public void FoldersParsedAtOnceEachKeepTheDevTracesFieldNames()
        {
            using var host = StartHost();
            // No device was initialised here, so the temp folder must be made by hand.
            Directory.CreateDirectory(TempFolder);
            // Event e names each of its 127 fields "v<e>", so a name taken from another parse's line shows.
            static string Fields(int e, string value) => string.Concat(Enumerable.Repeat($" v{e}{value}", 127));
            // 256 events, each with 127 fields, all named after their event.
            File.WriteAllText(Path.Combine(TempFolder, "many.yaml"), string.Concat(Enumerable.Range(0, 256).Select(e => $"{e} E{e}{Fields(e, "")}\n")));
            host.Call("ValvoTixParserService/SetDevTraceFiles", "[\"many.yaml\"]");
            var folders = Enumerable.Range(0, 6).Select(i => DebugFolder("at_once" + i)).ToList();
            for (var i = 0; i < folders.Count; i++)
            {
                // Event e goes into bits 8 and up of the header word, and its 127 values are all
                // the folder index.
                var words = Enumerable.Range(0, 256).SelectMany(e => new[] { 0xEEA4007Fu | (uint)e << 8 }.Concat(Enumerable.Repeat((uint)i, 127)));
                File.WriteAllBytes(Path.Combine(folders[i], "top.bin"), words.SelectMany(BitConverter.GetBytes).ToArray());
                AnnounceFolder(host, folders[i]);
            }

            // All six parses run at once, one thread each, so they share the DevTrace's field
            // table.
            folders.AsParallel().WithDegreeOfParallelism(folders.Count).ForAll(folder => ParseFolder(host, folder, false));

            WaitForWs(host, "Success", folders.Count);
            for (var i = 0; i < folders.Count; i++)
            {
                // For folder 2, event 3 reads "3 TOP_4 E3" and then " v3=0x00000002" 127 times.
                var expected = string.Concat(Enumerable.Range(0, 256).Select(e => $"{e} TOP_4 E{e}{Fields(e, $"=0x{i:X8}")}\n"));
                Assert.Equal(expected, File.ReadAllText(Path.Combine(folders[i], "top", "top_top_trace.txt")));
            }
        }

        [Fact]
        public void AnUnknownFolderAndAFolderWithoutDebugDataGiveTheErrorNotification()
        {
            using var host = StartHost();
            InitDevice(host, DevTraceFolder);
            var unknown = DebugFolder("unknown", DebugData.DumpName);
            var empty = DebugFolder("empty", "notes.txt");
            AnnounceFolder(host, empty);

            // This folder was never announced, so no DevTrace is recorded for it.
            ParseFolder(host, unknown, true);
            ParseFolder(host, empty, true);

            var errors = WaitForWs(host, "Error", 2).Select(n => (string)n["NotificationData"]).ToList();
            Assert.Contains($"Failed to parsed {unknown} directory.", errors);
            Assert.Contains($"Failed to parsed {empty} directory.", errors);
            // A folder that fails writes no dump output.
            Assert.False(Directory.Exists(Path.Combine(unknown, DebugData.DumpOutputFolder)));
        }
    }
}

using System;
using System.IO;
using System.Linq;
using System.Text;
using Newtonsoft.Json.Linq;
using Xunit;

namespace LiveEvents.Tests
{
    public class HostPluginTests
    {
        private const string BtTelemetryProvider = "c615dea3-e5e3-4009-9773-ea7b243a48fe";
        private const string BthPortProvider = "7eb959aa-2e7c-4b5e-a2a0-fb551a94c7ae";
        private const string BtCoExtSarProvider = "60af67b7-9aed-40dd-9c30-5fb78e5317f0";

        [Fact]
        public void HciHostFiltersEventsIntoItsLogAndChannel()
        {
            using (var host = new LiveHost(LiveHost.FreePort()))
            {
                // One rule per filter kind; each alias tells which rule let the event in.
                var kinds = new[] { "Exist", "Equals", "StartsWith", "Contains", "EndsWith", "RegEx" };
                // Exist ignores its value. "^0[EF]0" matches "0F01" but not "1E01", and "E0" is
                // contained in "AE0B".
                var values = new[] { "", "0E04", "0E", "E0", "01", "^0[EF]0" };
                var events = new JObject();
                for (var i = 0; i < kinds.Length; i++)
                {
                    // The keys "1".."6" number the events.
                    events[(i + 1).ToString()] = new JObject
                    {
                        ["EventName"] = "Hci" + kinds[i],
                        ["EventAlias"] = "By" + kinds[i],
                        ["EventFilters"] = new JObject
                        {
                            ["1"] = new JObject { ["FilterKeyName"] = "Code", ["FilterKeyType"] = kinds[i], ["FilterKeyVal"] = values[i] }
                        }
                    };
                }
                var config = new JObject { [BthPortProvider] = new JObject { ["Events"] = events } };
                Assert.True((bool)JObject.Parse(host.Call("hci_collector/SetConfig", config.ToString()))["Result"]);
                host.Call("hci_collector/StartHost");

                JObject Hci(string name, object code) => new JObject
                {
                    ["ProviderGuid"] = BthPortProvider, ["ID"] = 402, ["EventName"] = name,
                    ["Payloads"] = code == null ? new JObject() : new JObject { ["Code"] = JToken.FromObject(code) }
                };
                // Each pair is one matching and one failing Code. Hci("HciExist", null) has no
                // Code at all. "Other" matches a value but no configured name, so it is dropped.
                host.WriteEvents(
                    Hci("HciExist", "77"), Hci("HciExist", null),
                    Hci("HciEquals", "0E04"), Hci("HciEquals", "0E05"),
                    Hci("HciStartsWith", "0E99"), Hci("HciStartsWith", "F0E"),
                    Hci("HciContains", "AE0B"), Hci("HciContains", "AAAA"),
                    Hci("HciEndsWith", "FF01"), Hci("HciEndsWith", "01FF"),
                    Hci("HciRegEx", "0F01"), Hci("HciRegEx", "1E01"),
                    // A byte array payload is compared as hex text.
                    Hci("HciEquals", new JArray(0x0E, 0x04)),
                    Hci("Other", "0E04"));

                // Order follows the written events. The byte array [0x0E, 0x04] becomes "0E04",
                // giving the second ByEquals.
                var expected = new[] { "ByExist", "ByEquals", "ByStartsWith", "ByContains", "ByEndsWith", "ByRegEx", "ByEquals" };
                Assert.True(LiveHost.WaitFor(() => host.Received("msft_hci_data").Count >= expected.Length), host.OutputText);
                var published = host.Received("msft_hci_data").Select(JObject.Parse).ToList();
                Assert.Equal(expected, published.Select(line => (string)line["EventName"]));
                Assert.Equal(402, (int)published[0]["Data"]["EventId"]);

                // The log path is taken before StopHost. Single requires exactly one filter log in
                // the folder.
                var log = Directory.GetFiles(host.Folder, "prinerel-msft-filter-*.log").Single();
                var stop = JObject.Parse(host.Call("hci_collector/StopHost"));
                Assert.True((bool)stop["Result"]);
                Assert.Equal(expected, File.ReadAllLines(log).Select(l => (string)JObject.Parse(l)["EventName"]));

                // db says the collector stays enabled, so StopHost kept it running; StopAll ends it.
                Assert.True((bool)JObject.Parse(host.Call("hci_collector/StopAll"))["Result"]);
                host.WriteEvents(Hci("HciExist", "78"));
                // Without this pause the event could still be in flight, and the count check would
                // pass trivially.
                System.Threading.Thread.Sleep(1000);
                Assert.Equal(expected.Length, host.Received("msft_hci_data").Count);
                // The second StopHost finds nothing running and reports it in the first FilePaths
                // entry.
                Assert.Equal("Is not started yet", (string)JObject.Parse(host.Call("hci_collector/StopHost"))["FilePaths"][0]);
            }
        }

        [Fact]
        public void HciCollectorGivesItsConfigTakesAPresetAndRecordsAnnouncedFolders()
        {
            using (var host = new LiveHost(LiveHost.FreePort()))
            {
                var config = new JObject { [BthPortProvider] = new JObject() }.ToString();
                host.Call("hci_collector/SetConfig", config);
                // String equality: GetConfig must return the text exactly as set, indentation
                // included.
                Assert.Equal(config, (string)JObject.Parse(host.Call("hci_collector/GetConfig"))["Message"]);
                host.Call("hci_collector/Configure", "{\"preset\":\"P7\",\"is_enabled\":true}");
                // C# formats the bool as "True".
                Assert.True(LiveHost.WaitFor(() => host.OutputText.Contains("preset: P7, is_enabled: True")), host.OutputText);

                // 005 subscribes to the same channel; a folder named for 6050 is a manual dump.
                var folder = Path.Combine(host.Folder, "dump_6050");
                host.Call("events/publish", new JObject { ["channel"] = "debug_folder_created", ["data"] = folder }.ToString());
                var log = Directory.GetFiles(host.Folder, "prinerel-msft-filter-*.log").Single();
                Assert.True(LiveHost.WaitFor(() => File.ReadAllText(log).Contains("PrinerelFolderReady")), host.OutputText);
                var record = JObject.Parse(File.ReadAllLines(log).Single(l => l.Contains("PrinerelFolderReady")));
                Assert.Equal(folder, (string)record["Data"]["Folder"]);
                Assert.Equal("manual", (string)record["Data"]["DumpType"]);
            }
        }

        [Fact]
        public void BtCoExtSarCountsFirmwareUpdatesWhileOnline()
        {
            using (var host = new LiveHost(LiveHost.FreePort()))
            {
                // NotificationData is a JSON string inside the message, so it is parsed a second
                // time. The last message reflects the latest counters.
                int StepUps() => (int)JArray.Parse((string)JObject.Parse(host.Received("ws").Last())["Data"]["NotificationData"])
                    .Single(c => (string)c["CounterName"] == "BT step-up")["RawValue"];

                host.WriteEvents(BtCoExtSarUpdate(2));
                Assert.True(LiveHost.WaitFor(() => host.Received("ws").Count == 1), host.OutputText);
                var notification = JObject.Parse(host.Received("ws")[0])["Data"];
                Assert.Equal("FW_NTFY_BT_COEX_SAR_UPDATE_REPORT", (string)notification["NotificationType"]);
                Assert.Equal(2, StepUps());

                host.Publish("/device/init", new JObject());
                host.Publish("go_offline", new JObject());
                Assert.True(LiveHost.WaitFor(() => host.OutputText.Contains("unRegisterBtCoExtEtwEvent")), host.OutputText);
                host.WriteEvents(BtCoExtSarUpdate(1));
                System.Threading.Thread.Sleep(1000);
                // While offline, the update of 1 produces no notification, so the first one stays
                // alone.
                Assert.Single(host.Received("ws"));

                // Online again: a new session, which the stand-in feeds the events file from its start
                // (2 + 1 on counters that /device/init reset).
                host.Publish("go_online", new JObject());
                // Reaching 3 means both events in the file were read again, not just the newest.
                Assert.True(LiveHost.WaitFor(() => host.Received("ws").Count == 3), host.OutputText);
                Assert.Equal(3, StepUps());
            }
        }

        /// <summary>
        /// The collector starts with the plug-in; version 1, 8 bytes, limits A/B, step up/down, dictate (23 bytes).
        /// </summary>
        private static JObject BtCoExtSarUpdate(byte stepUp) => new JObject
        {
            ["ProviderGuid"] = BtCoExtSarProvider, ["ID"] = 7,
            ["Data"] = Convert.ToHexString(new byte[0]
                .Concat(BitConverter.GetBytes(1u)).Concat(BitConverter.GetBytes(DateTime.UtcNow.Ticks))
                .Concat(BitConverter.GetBytes(8u)).Concat(BitConverter.GetBytes((ushort)20)).Concat(BitConverter.GetBytes((ushort)21))
                .Concat(new byte[] { stepUp, 0, 1 }).ToArray())
        };

        [Fact]
        public void BtCoExtSarDropsAPayloadShorterThanAnUpdate()
        {
            using (var host = new LiveHost(LiveHost.FreePort()))
            {
                // The first event lacks the three counts (20 of 23 bytes).
                var truncated = BtCoExtSarUpdate(2);
                // 40 hex characters are 20 bytes: version 4, ticks 8, length 4, and two 2-byte
                // limits.
                truncated["Data"] = ((string)truncated["Data"]).Substring(0, 40);
                host.WriteEvents(truncated, BtCoExtSarUpdate(2));

                Assert.True(LiveHost.WaitFor(() => host.Received("ws").Count >= 1), host.OutputText);
                // The one-second pause gives a notification from the truncated event time to
                // appear. Assert.Single then proves only the full update produced one.
                System.Threading.Thread.Sleep(1000);
                Assert.Single(host.Received("ws"));
            }
        }

        [Fact]
        public void TrinityFeedsTheAnalyzerAndACompletedFlowRequestsADump()
        {
            // 020 posts its dump request to localhost:8082, the gateway port wtf.json ships with.
            using (var host = new LiveHost(8082))
            {
                Assert.Equal("false", (string)JObject.Parse(host.Call("TrinityService/IsTrinityCollectingStarted"))["Message"]);
                Assert.True((bool)JObject.Parse(host.Call("TrinityService/StartCollecting"))["Result"]);
                Assert.Equal("true", (string)JObject.Parse(host.Call("TrinityService/IsTrinityCollectingStarted"))["Message"]);

                // Each event's bytes are the UTF-16 JSON line the analyzer reads.
                JObject Telemetry(string name, int ms)
                {
                    // Encoding.Unicode is UTF-16 little-endian, so every character, including the
                    // closing NUL, takes two bytes.
                    var line = new JObject
                    {
                        ["ProviderGuid"] = BtTelemetryProvider, ["EventName"] = name,
                        ["SystemTime"] = (638000000000000000L + ms * 10000L).ToString(), ["Data"] = new JObject { ["Handle"] = "0001" }
                    }.ToString(Newtonsoft.Json.Formatting.None);
                    return new JObject
                    {
                        ["ProviderGuid"] = BtTelemetryProvider, ["ID"] = 1,
                        ["Data"] = Convert.ToHexString(Encoding.Unicode.GetBytes(line + "\0"))
                    };
                }
                // The shipped BTEventConfig.json names no event that carries a MAC, so the flow's MAC stays 0
                // and its profile is the device at that address; the dump lists the connected devices.
                File.WriteAllLines(Path.Combine(host.Folder, "windows-devices.txt"), new[]
                {
                    "Bluetooth connected paired Bluetooth#Bluetooth00:11:22:33:44:55-00:00:00:00:00:00 Car Kit",
                    "Bluetooth disconnected paired Bluetooth#Bluetooth00:11:22:33:44:55-aa:bb:cc:dd:ee:01 Speaker",
                    "BluetoothLE connected paired BluetoothLE#BluetoothLE00:11:22:33:44:55-aa:bb:cc:dd:ee:02 Mouse"
                });
                host.WriteEvents(Telemetry("Create_Connection", 0), Telemetry("Connection_Complete", 200),
                    Telemetry("Encryption_Change", 300), Telemetry("Read_Remote_Version_Complete", 400));

                var logs = Path.Combine(host.Folder, "logs");
                // Waiting for a non-empty file, not mere existence, avoids parsing a dump.json
                // that is still being written.
                Assert.True(LiveHost.WaitFor(() => Directory.Exists(logs) && Directory.GetFiles(logs, "dump.json", SearchOption.AllDirectories).Any(f => new FileInfo(f).Length > 0)),
                    host.OutputText);
                var dump = JObject.Parse(File.ReadAllText(Directory.GetFiles(logs, "dump.json", SearchOption.AllDirectories).Single()));
                // The dump's reason holds the request as JSON text, so it is parsed again.
                var request = JObject.Parse((string)dump["reason"]);
                Assert.Equal("6051_ConnectionSetup", (string)request["reason"]);
                Assert.Contains("Read_Remote_Version_Complete", (string)request["description"]);
                // The second line of the description is itself a JSON object.
                var info = JObject.Parse(((string)request["description"]).Split('\n')[1]);
                Assert.Equal("Car Kit", (string)info["ProfileName"]);
                // The disconnected Speaker is left out. isLE follows the BluetoothLE entries.
                Assert.Equal("Car Kit False,Mouse True", string.Join(",", info["ConnectedBTDevices"].Select(d => $"{d["szName"]} {d["isLE"]}")));

                Assert.True((bool)JObject.Parse(host.Call("TrinityService/StopCollecting"))["Result"]);
                Assert.Equal("false", (string)JObject.Parse(host.Call("TrinityService/IsTrinityCollectingStarted"))["Message"]);
            }
        }
    }
}

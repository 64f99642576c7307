using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using Prinerel.HostCommandService.Net.Service;
using Prinerel.YoyoHostCommands.Data.Field;
using Prinerel.YoyoHostCommands.Data.Layouts.BitmapFieldLayout;
using Prinerel.YoyoHostCommands.Data.Layouts.DropdownFieldLayout;
using Prinerel.YoyoHostCommands.Data.Layouts.StructFieldLayout;
using Prinerel.YoyoHostCommands.Data.Layouts.TextboxFieldLayout;
using WtfHost.Tests;
using Xunit;

namespace HostCommand.Tests
{
    /// <summary>
    /// The jobs of the PrinerelHostCommandService plug-in, called over HTTP in the running host
    /// against the shipped HostCommands data.
    /// </summary>
    public class HostCommandServiceTests : IClassFixture<HostFixture>
    {
        /// <summary>
        /// One host process serves all tests of this class through the class fixture, so these
        /// tests share its state.
        /// </summary>
        private readonly HostFixture m_Host;

        public HostCommandServiceTests(HostFixture host) => m_Host = host;

        [Fact]
        public void HardwareGroupsAndCommandsComeFromTheListedFiles()
        {
            Assert.Equal(new[] { "Default" }, m_Host.CallService("GetHwNames")["Data"].ToObject<string[]>());
            Assert.Equal(new uint[] { 2 }, m_Host.CallService("GetGroupIds", "Default")["Data"].ToObject<uint[]>());
            Assert.Equal(new uint[] { 1 },
                m_Host.CallService("GetCommandIds", "{\"hwName\":\"Default\",\"groupId\":2}")["Data"].ToObject<uint[]>());
            var command = m_Host.CallService("GetHostCommand", "{\"hwName\":\"Default\",\"groupId\":2,\"commandId\":1}");
            Assert.True((bool)command["Result"]);
            Assert.Equal("Config", (string)command["Data"]["Data"]["Name"]);
            Assert.Equal(32u, command["Data"].ToObject<Prinerel.YoyoHostCommands.Data.Command.HostCommand>().DataInternal.GetSize());
        }

        [Fact]
        public void UnknownHardwareOrGroupGivesNothingAndMissingIdsAnError()
        {
            // An unknown hardware name is not an error: Result is true and the list is empty.
            var groups = m_Host.CallService("GetGroupIds", "Nope");
            Assert.True((bool)groups["Result"]);
            Assert.Empty(groups["Data"]);
            // An unknown group also succeeds, with null Data.
            var command = m_Host.CallService("GetHostCommand", "{\"hwName\":\"Default\",\"groupId\":7,\"commandId\":1}");
            Assert.True((bool)command["Result"]);
            Assert.Equal(JTokenType.Null, command["Data"].Type);
            // A missing groupId is the one case that fails, with this exact message.
            var commands = m_Host.CallService("GetCommandIds", "{\"hwName\":\"Default\"}");
            Assert.False((bool)commands["Result"]);
            Assert.Equal("Error body does not contain group Id", (string)commands["Message"]);
        }

        /// <summary>
        /// The string is the little-endian field values, and 035 reads it back into the fields of
        /// the command it was made for.
        /// </summary>
        [Fact]
        public void HostCommandStringPacksFieldsLittleEndianAndFillsTheCommandBack()
        {
            // 4660 is 0x1234 and goes out as "3412", low byte first; 1 and 3 become "01" and "03",
            // which gives "34120103".
            var text = m_Host.CallService("GetHostCommandString",
                "{\"size\":32,\"fields\":[{\"size\":16,\"value\":4660},{\"size\":8,\"value\":1},{\"size\":8,\"value\":3}]}");
            Assert.Equal("34120103", (string)text["Data"]);

            var command = m_Host.CallService("GetHostCommand", "{\"hwName\":\"Default\",\"groupId\":2,\"commandId\":1}")["Data"]
                .ToObject<Prinerel.YoyoHostCommands.Data.Command.HostCommand>();
            command.DataInternal.SetValue((string)text["Data"]);
            var fields = ((StructFieldLayout)command.DataInternal.LayoutInstance).FieldsInternal.ToList();
            Assert.Equal(0x1234u, ((TextboxFieldLayout)fields[0].LayoutInstance).GetValue());
            // The second byte, 01, selects the dropdown entry shown as "5 GHz".
            Assert.Equal("5 GHz", ((DropdownFieldLayout)fields[1].LayoutInstance).GetStringValue());
            Assert.Equal(3u, ((BitmapFieldLayout)fields[2].LayoutInstance).GetValue());

            // A string cannot be built from an empty field list.
            var empty = m_Host.CallService("GetHostCommandString", "{\"size\":32,\"fields\":[]}");
            Assert.False((bool)empty["Result"]);
        }

        [Fact]
        public void HostCommandGoesToTheAdapterAndAnUnansweredOneFails()
        {
            // Group and command ids are sent as strings here. The device file written by the
            // fixture has an hcmd line for group 2 command 1 only.
            var sent = m_Host.CallService("SendHostCommand", "{\"groupId\":\"2\",\"commandId\":\"1\",\"cmd\":\"34120103\"}");
            Assert.True((bool)sent["Result"], (string)sent["Message"]);
            // Command 3 has no hcmd line in the device file, so the send fails with this message.
            var unanswered = m_Host.CallService("SendHostCommand", "{\"groupId\":\"2\",\"commandId\":\"3\",\"cmd\":\"00\"}");
            Assert.False((bool)unanswered["Result"]);
            Assert.Equal("Error Failed to send command", (string)unanswered["Message"]);
        }

        [Fact]
        public void HciConfigurationIsFoundByOpCodeAndType()
        {
            Assert.True((bool)m_Host.CallService("CreateHciProvider")["Result"]);
            // opCode 3098 with type 1 finds "Interval"; the same opCode with type 2 gives null
            // Data, not an error.
            var configuration = m_Host.CallService("GetHciConfiguration", "{\"opCode\":3098,\"type\":1}");
            Assert.Equal("Interval", (string)configuration["Data"]["Data"]["Name"]);
            Assert.Equal(JTokenType.Null, m_Host.CallService("GetHciConfiguration", "{\"opCode\":3098,\"type\":2}")["Data"].Type);
        }

        /// <summary>
        /// The packet is {01, opcode, length, config type, config length, config bytes}; the BT
        /// collector stand-in records what reached it, byte for byte (vendor opcode 0xFC01).
        /// </summary>
        [Fact]
        public void HciCommandPacketReachesTheBtCollector()
        {
            // 64513 is 0xFC01. The expected packet is 01, FC01 low byte first (01 FC), length 04
            // (type, config length and two value bytes), type 01, config length 02, and 513 =
            // 0x0201 low byte first (01 02).
            var sent = m_Host.CallService("SendHciCommand",
                "{\"OpCode\":64513,\"ConfigType\":1,\"Values\":{\"size\":16,\"fields\":[{\"size\":16,\"value\":513}]}}");
            Assert.True((bool)sent["Result"], (string)sent["Message"]);
            Assert.Contains("0101FC0401020102", File.ReadAllLines(Path.Combine(m_Host.Folder, "hci_commands.txt")));

            // Without Values no packet is built and the call fails.
            var noValues = m_Host.CallService("SendHciCommand", "{\"OpCode\":3098,\"ConfigType\":1}");
            Assert.False((bool)noValues["Result"]);
        }

        [Fact]
        public void SignalFilesAreListedAndReadOnlyInsideTheSignalsFolder()
        {
            var tree = m_Host.CallService("GetSignalFileTree")["Data"];
            Assert.Equal("Signals", (string)tree["name"]);
            Assert.Equal("Signals.json", (string)tree["files"][0]["name"]);
            var groups = m_Host.CallService("GetSignalGroups", "{\"fileName\":\"Signals.json\",\"fileDirectoryName\":\"\"}")["Data"];
            Assert.Equal(new[] { "Rssi", "Snr" }, groups[0]["signals"].Select(s => (string)s["name"]));
            // ".." as the directory would point outside the Signals folder; the call reports the
            // file as not existing.
            var outside = m_Host.CallService("GetSignalGroups", "{\"fileName\":\"HciCommands.json\",\"fileDirectoryName\":\"..\"}");
            Assert.False((bool)outside["Result"]);
            Assert.Contains("Signals file does not exist.", (string)outside["Message"]);
        }

        [Fact]
        public void MetadataValueIsReadByKey()
        {
            // The value is trimmed before the comparison.
            Assert.Equal("1.0", ((string)m_Host.CallService("GetMetadata", "version")["Data"]).Trim());
            Assert.False((bool)m_Host.CallService("GetMetadata", "nothing")["Result"]);
        }

        /// <summary>
        /// A HostCommandsUser folder in the workspace overrides the shipped files.
        /// </summary>
        [Fact]
        public void UserFolderOverridesTheShippedMetadata()
        {
            // The test uses its own workspace so the host's shipped data stays as it is.
            var workspace = Directory.CreateTempSubdirectory("hostcommand-ws").FullName;
            try
            {
                Directory.CreateDirectory(Path.Combine(workspace, "HostCommands"));
                Directory.CreateDirectory(Path.Combine(workspace, "HostCommandsUser"));
                File.WriteAllText(Path.Combine(workspace, "HostCommands", "host_commands.metadata.txt"), "@version: 1.0");
                File.WriteAllText(Path.Combine(workspace, "HostCommandsUser", "host_commands.metadata.txt"), "@version: 2.0");
                // The service is built directly on the workspace, without the host.
                var service = new PrinerelHostCommandService(workspace, null);
                Assert.Equal("2.0", service.GetMetadata("version").Data);
            }
            finally
            {
                Directory.Delete(workspace, true);
            }
        }
    }

    /// <summary>
    /// The host (HostProcess) on the shipped gateway port (8082), because SendHciCommand posts to the
    /// BT collector at localhost:8082. The plug-in's workspace is the output folder, which holds the
    /// shipped HostCommands data; the wlanapi stand-in (on LD_LIBRARY_PATH) reads the device file
    /// written here.
    /// </summary>
    public sealed class HostFixture : HostProcess
    {
        private const string Device =
            "interface 5f1c2a9e-0b7d-4c3e-9a21-6d4e8f0b1c2d 4 Intel(R) Wi-Fi 6E AX211 160MHz\n" +
            "hcmd 2 1 0100000000000000\n";

        public HostFixture()
            : base(port: 8082, prepare: (folder, environment) =>
            {
                File.WriteAllText(Path.Combine(folder, "wlanapi-device.txt"), Device);
                // The variable tells the wlanapi library where the device file is.
                environment["WLANAPI_DEVICE_FILE"] = Path.Combine(folder, "wlanapi-device.txt");
            })
        {
        }

        /// <summary>
        /// Posts the body to one endpoint of the plug-in and parses its answer.
        /// </summary>
        public JObject CallService(string endPoint, string body = "") =>
            JObject.Parse(Call("PrinerelHostCommandService/" + endPoint, body));
    }
}

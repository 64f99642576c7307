using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using ValvoTix.TraceParser.Net.Api.Packet.DebugPackets;
using ValvoTix.TraceParser.Net.Api.Service.Data.Top;
using ValvoTix.TraceParser.Net.Api.Service.Data.WiFi;
using ValvoTix.TraceParser.Net.Imp.Factory;
using ValvoTix.TraceParser.Net.Imp.Service.NPK;
using Xunit;

namespace TraceParser.Tests
{
    /// <summary>
    /// Runs 024 through its factory and the ParserService stand-in (stubs/ParserService) on trace
    /// words built here: a header word (signature, initiator, event, timestamp flag, field count),
    /// an optional timestamp word, then the field words.
    /// </summary>
    public sealed class TraceParserServiceTests : IDisposable
    {
        /// <summary>
        /// The expected text of WiFiTrace, one line per packet.
        /// </summary>
        private static readonly string[] WiFiLines =
        {
            "0 WIFI_5 EVT_TEST ts=4096 systime=0x00000005 value=0x00070008",
            "1 WIFI_5 EVT_0x02 F0=0xABCD1234",
            "2 WIFI_4 INVALID 0xEEA"
        };

        private readonly DirectoryInfo m_Folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "trace-parser-tests-" + Guid.NewGuid().ToString("N")));
        private readonly FileInfo m_DevTrace;

        public TraceParserServiceTests()
        {
            m_DevTrace = new FileInfo(Path.Combine(m_Folder.FullName, "devtrace.txt"));
            // Maps event 0x81 to EVT_TEST with fields systime and value; events not listed get
            // generic names, as EVT_0x02 and F0 in the expected lines.
            File.WriteAllText(m_DevTrace.FullName, "# event id, packet name, field names\n0x81 EVT_TEST systime value\n");
        }

        public void Dispose() => m_Folder.Delete(true);

        // Two WiFi packets, then one with the Top signature, which the WiFi parser marks invalid.
        private static byte[] WiFiTrace => Words(0xEEC58182, 0x1000, 5, 0x00070008, 0xEEC50201, 0xABCD1234, 0xEEA40300);

        [Fact]
        public void WiFiTraceGivesTextPacketsJsonAndFiles()
        {
            var service = TraceParserServiceFactory.CreateNew().GetWiFiTraceParserService();

            var text = service.GetTextPacketData(WiFiData(WiFiTrace)).Single();
            Assert.Equal("wifi_trace", text.Name);
            Assert.Equal(WiFiLines, text.Data);

            var packets = service.GetDebugPacketData(WiFiData(WiFiTrace)).Single();
            Assert.Equal("wifi_trace", packets.Name);
            var first = packets.Packets.First();
            Assert.True(first.IsValid);
            Assert.Equal(("EVT_TEST", "WIFI_5"), (first.Name, first.SourceName));
            // The first packet's header: signature 0xEEC, initiator 5, event 0x81, with a
            // timestamp word 0x1000, the ts=4096 of its text line.
            Assert.Equal((0xEECu, 5u, 0x81u, true, 0x1000u), (first.Header.SignatureId, first.Header.InitiatorId, first.Header.EventId, first.Header.HasTimestamp, first.Header.Timestamp));
            var value = first.Fields.Last();
            Assert.Equal(("value", 0x00070008u), (value.Name, value.Value));
            // value 0x00070008 splits into hi 7 and lo 8; only hi has a display text.
            Assert.Equal(new[] { ("hi", 7u, "0x0007"), ("lo", 8u, (string)null) }, value.SubFields.Select(s => (s.Name, s.Value, s.DisplayValue)));
            Assert.False(packets.Packets.Last().IsValid);
            Assert.Empty(packets.Packets.Last().Fields);

            var json = service.GetJsonPacketData(WiFiData(WiFiTrace), null).ToList();
            Assert.Equal(3, json.Count);
            Assert.Equal("wifi_trace", json[0]["File"].GetValue<string>());
            Assert.Equal(4096u, json[0]["Timestamp"].GetValue<uint>());
            Assert.Equal(0x00070008u, json[0]["value"].GetValue<uint>());
            // A subfield shows its display text when it has one, else its value.
            Assert.Equal("0x0007", json[0]["value.hi"].GetValue<string>());
            Assert.Equal(8u, json[0]["value.lo"].GetValue<uint>());
            // The second packet carries no timestamp word.
            Assert.False(json[1].ContainsKey("Timestamp"));

            var traceFile = new FileInfo(Path.Combine(m_Folder.FullName, "trace.bin"));
            File.WriteAllBytes(traceFile.FullName, WiFiTrace);
            var output = new DirectoryInfo(Path.Combine(m_Folder.FullName, "out"));
            var files = service.ParseDataToFiles(new WiFiFileTraceData { TraceFilePath = traceFile, OutputDirectory = output, DevTraceFilePath = m_DevTrace, RegisterFilesDirectory = m_Folder }).ToList();
            // The output file is "trace_" plus the parser's output name, inside OutputDirectory.
            Assert.Equal(Path.Combine(output.FullName, "trace_wifi_trace.txt"), files.Single().FullName);
            Assert.Equal(WiFiLines, File.ReadAllLines(files.Single().FullName));
        }

        [Fact]
        public void TopTraceGivesTextPacketsAndFilesButNoJsonOrOsTime()
        {
            var service = TraceParserServiceFactory.CreateNew().GetTopTraceParserService();
            // Event 0x81 gives EVT_TEST; the single field word 7 becomes systime.
            var trace = Words(0xEEA48102, 7);
            var data = new TopBinaryTraceData { YoyoData = trace, DevTraceFilePath = m_DevTrace, RegisterFilesDirectory = m_Folder };

            Assert.Equal(new[] { "0 TOP_4 EVT_TEST systime=0x00000007" }, service.GetTextPacketData(data).Single().Data);
            var packets = service.GetDebugPacketData(data).Single();
            Assert.Equal("top_trace", packets.Name);
            // The header asks for two fields and only one follows.
            var packet = packets.Packets.Single();
            Assert.False(packet.IsValid);
            Assert.Equal(("EVT_TEST", 0xEEAu), (packet.Name, packet.Header.SignatureId));
            Assert.Equal(new[] { "systime" }, packet.Fields.Select(f => f.Name));

            var traceFile = new FileInfo(Path.Combine(m_Folder.FullName, "top.bin"));
            File.WriteAllBytes(traceFile.FullName, trace);
            var file = service.ParseDataToFiles(new TopFileTraceData { TraceFilePath = traceFile, DevTraceFilePath = m_DevTrace, RegisterFilesDirectory = m_Folder }).Single();
            // No OutputDirectory is given; the file is expected in m_Folder, named "top_" plus the
            // output name.
            Assert.Equal(Path.Combine(m_Folder.FullName, "top_top_trace.txt"), file.FullName);

            Assert.Throws<NotSupportedException>(() => service.GetJsonPacketData(data, new Filters()));
            Assert.Throws<NotSupportedException>(() => service.GetTextPacketDataWithOsSystime(data, 1));
        }

        [Fact]
        public void FiltersChooseThePacketsAndFieldsOfTheJson()
        {
            var service = TraceParserServiceFactory.CreateNew().GetWiFiTraceParserService();
            // Only EVT_TEST packets, and of their fields only value; the Name key still appears.
            var filters = new Filters { PacketNames = { "EVT_TEST" }, FieldNames = { "value" } };

            var json = service.GetJsonPacketData(WiFiData(WiFiTrace), filters).Single();

            Assert.Equal("EVT_TEST", json["Name"].GetValue<string>());
            Assert.True(json.ContainsKey("value"));
            Assert.False(json.ContainsKey("systime"));
        }

        [Fact]
        public void TextShowsOsTimeAtTheOffsetAndDropsOutputsWithoutLines()
        {
            var service = TraceParserServiceFactory.CreateNew().GetWiFiTraceParserService();

            var line = service.GetTextPacketDataWithOsSystime(WiFiData(WiFiTrace), 2.5f).Single().Data.First();

            // 2.5 hours is 02:30:00, and the packet's timestamp 4096 adds .004096 seconds, so
            // timestamps count microseconds here.
            Assert.Equal("0 WIFI_5 EVT_TEST 02:30:00.004096 systime=0x00000005 value=0x00070008", line);
            // Less than one word: the parser's only output has no lines.
            Assert.Empty(service.GetTextPacketData(WiFiData(new byte[] { 1, 2 })));
        }

        [Fact]
        public void NpkFileIsConvertedToRawData()
        {
            var input = Path.Combine(m_Folder.FullName, "in.npk");
            var output = Path.Combine(m_Folder.FullName, "out.raw");
            // The words 3 and 2 before "abc" and "de" match their lengths; the parsed output is
            // the two pieces joined.
            var npk = Encoding.ASCII.GetBytes("NPK\0").Concat(Words(2, 3)).Concat(Encoding.ASCII.GetBytes("abc")).Concat(Words(2)).Concat(Encoding.ASCII.GetBytes("de")).ToArray();
            File.WriteAllBytes(input, npk);
            var service = new NPKTraceParserService();

            Assert.True(service.Parse(input, output));
            Assert.Equal("abcde", File.ReadAllText(output));

            File.WriteAllText(input, "not a package");
            // A file not built as above gives false.
            Assert.False(service.Parse(input, output));
        }

        private WiFiBinaryTraceData WiFiData(byte[] trace)
        {
            return new WiFiBinaryTraceData { YoyoData = trace, DevTraceFilePath = m_DevTrace, RegisterFilesDirectory = m_Folder };
        }

        /// <summary>
        /// Each word in the machine's byte order, little-endian on x86 and x64.
        /// </summary>
        private static byte[] Words(params uint[] words) => words.SelectMany(BitConverter.GetBytes).ToArray();
    }
}

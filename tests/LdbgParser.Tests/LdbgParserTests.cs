using System;
using System.IO;
using System.Linq;
using LdbgParser;
using LdbgParser.Parsers;
using LdbgParser.Parsers.MemoryLayoutData;
using Newtonsoft.Json.Linq;
using Xunit;

namespace LdbgParser.Tests
{
    /// <summary>
    /// Runs the parser on small hand-written dumps and annotated headers. All in one class, because
    /// the parser keeps some static state.
    /// </summary>
    public class LdbgParserTests : IDisposable
    {
        private const string WifiHeader =
            "//@EVENT_STRUCT_START\ntypedef struct {\nU32 systime; //@31:0 systime.d\nU32 value; //@31:16 hi.d, 15:0 lo.d\n} EVT_TEST_S;\n" +
            "//@EVENT_STRUCT_END\n//@EVENT_ID_START\n EVT_TEST = 0x81,\n//@EVENT_ID_END\n";
        private const string MfuartHeader =
            "//@EVENT_STRUCT_START\ntypedef struct {\nU32 systime; //@31:0 systime.d\nU32 state; //@31:8 code.d, 7:0 step.d\n} EVT_BOOT_S;\n" +
            "//@EVENT_STRUCT_END\n//@EVENT_ID_START\n EVT_BOOT = 0x10,\n//@EVENT_ID_END\n";
        private const string AuxiliaryHeader =
            "//@EVENT_STRUCT_START\ntypedef struct {\nU32 access; //@31:28 master, 17:0 address @enum master: 1 UMAC, 3 LMAC1\n" +
            "U32 periph_data; //@31:0 data\n} EVT_WR_S;\n//@EVENT_STRUCT_END\n//@EVENT_ID_START\n EVT_WR = 0x20,\n//@EVENT_ID_END\n";

        // Header words: signature 0xEEC/0xEEA, initiator, event, timestamp flag (0x80) and word count.
        private const string WifiInput = "wrapsCnt = 0x00000000\nEEC58183\n0x00001000\n00000005\n00070008\n";
        private const string MfuartInput = "EEAE1082\n00002000\n00000307\nEEAE1082\n00003000\n00000408\n";
        private const string AuxiliaryInput = "EEA42002\n10020010\n0000002A\nEEA42002\n30000014\n0000002B\n";

        private readonly string m_Root = Path.Combine(Path.GetTempPath(), "ldbg-" + Guid.NewGuid().ToString("N"));
        private readonly string m_DevTrace;

        public LdbgParserTests()
        {
            m_DevTrace = Path.Combine(m_Root, "devtrace");
            Directory.CreateDirectory(m_DevTrace);
            File.WriteAllText(Path.Combine(m_DevTrace, "usniffer_larc.h"), WifiHeader);
            File.WriteAllText(Path.Combine(m_DevTrace, "usniffer_mfu_sw.h"), MfuartHeader);
            File.WriteAllText(Path.Combine(m_DevTrace, "usniffer_aux_i.h"), AuxiliaryHeader);
        }

        public void Dispose()
        {
            if (Directory.Exists(m_Root)) Directory.Delete(m_Root, true);
        }

        private ContextConfiguration Config(string mode, string input, string devTrace = null)
        {
            var inputFile = Path.Combine(m_Root, mode + "-" + Guid.NewGuid().ToString("N") + ".txt");
            File.WriteAllText(inputFile, input);
            return new ContextConfiguration
            {
                ParsingMode = mode, InputFiles = new[] { inputFile }, OutputFile = Path.Combine(m_Root, mode + "-out.txt"),
                DevtracePath = devTrace ?? m_DevTrace
            };
        }

        [Fact]
        public void WifiTextReportDecodesTheNamedEvent()
        {
            var config = Config(LdbgParserCores.Wifi, WifiInput);

            var result = new LdbgParserImp().Run(config);

            Assert.True(result.IsSuccessful, result.Message + result.Exception);
            Assert.Equal(1, result.ValidSamples);
            Assert.Equal(1, result.PacketTypeCountDict["LMAC uSniffer"]);
            var report = File.ReadAllText(config.OutputFile);
            Assert.Contains("wrapsCnt = 0x00000000", report);
            Assert.Contains("1     WIFI_LARC TEST", report);
            Assert.Contains("systime 4.096,", report);
            Assert.Contains("value                          0x00000005 \thi 0, lo 5,", report);
        }

        [Fact]
        public void MfuartTextReportGoesToTaggedFileInTimeOrder()
        {
            var config = Config(LdbgParserCores.Mfuart, MfuartInput);
            var requested = config.OutputFile;

            var result = new LdbgParserImp().Run(config);

            Assert.True(result.IsSuccessful, result.Message + result.Exception);
            Assert.Equal(Path.Combine(m_Root, "Mfuart-out_mfu.txt"), config.OutputFile);
            Assert.False(File.Exists(requested));
            Assert.Equal(2, result.PacketTypeCountDict["MFUART SW"]);
            Assert.True(result.TimeSpan > 0);
            var report = File.ReadAllText(config.OutputFile);
            Assert.Contains("1     MFUART BOOT", report);
            Assert.Contains("code 3, step 7,", report);
            Assert.True(report.IndexOf("code 3, step 7") < report.IndexOf("code 4, step 8"));
        }

        [Fact]
        public void AuxiliaryTextReportShowsSourceAddressAndValue()
        {
            var config = Config(LdbgParserCores.Auxiliary, AuxiliaryInput);

            var result = new LdbgParserImp().Run(config);

            Assert.True(result.IsSuccessful, result.Message + result.Exception);
            Assert.EndsWith("_aux.txt", config.OutputFile);
            Assert.Equal(2, result.PacketTypeCountDict["AUX I PERIPH"]);
            var report = File.ReadAllText(config.OutputFile);
            // Bit 17 of the address picks the CRF side; the master enum names the source.
            Assert.Contains("UMAC_WR   [0xa20010]     CRFSLAVE", report);
            Assert.Contains("LMAC1_WR   [0xa20014]     CRFMASTER", report);
            Assert.Contains("<-- 0x0000002b", report);
        }

        [Fact]
        public void AuxiliaryRPeriphReportNamesTheCrfSideOfBothAcceptedSignatures()
        {
            File.WriteAllText(Path.Combine(m_DevTrace, "usniffer_aux_r.h"), AuxiliaryHeader.Replace("periph_data", "secondData").Replace("0x20", "0xE0"));
            // Headers 0xEEC and 0xEEB with initiator 9 and event 0xE0; the wrapped word's initiator 13 marks a periph packet.
            var config = Config(LdbgParserCores.Auxiliary, "EEC9E002\n100D0010\n0000002A\nEEB9E002\n300D0014\n0000002B\n");

            var result = new LdbgParserImp().Run(config);

            Assert.True(result.IsSuccessful, result.Message + result.Exception);
            Assert.Equal(2, result.PacketTypeCountDict["AUX R PERIPH"]);
            var report = File.ReadAllText(config.OutputFile);
            Assert.Contains("UMAC_WR   [0xa30010]     CRFMASTER", report);
            Assert.Contains("LMAC1_WR   [0xa30014]     CRFSLAVE", report);
        }

        [Fact]
        public void JsonReportIsWrittenBesideTheOutputFile()
        {
            var wifi = Config(LdbgParserCores.Wifi, WifiInput);
            var mfuart = Config(LdbgParserCores.Mfuart, MfuartInput);

            Assert.True(new LdbgParserImp().RunJson(wifi).IsSuccessful);
            Assert.True(new LdbgParserImp().RunJson(mfuart).IsSuccessful);

            var wifiPacket = JArray.Parse(File.ReadAllText(Path.Combine(m_Root, "Wifi-out.sysmon.json"))).Single();
            Assert.Equal("TEST", (string)wifiPacket["EventName"]);
            Assert.Equal(4096, (int)wifiPacket["Timestamp"]);
            Assert.Equal("5", (string)wifiPacket["Fields"][0]["SubFields"][1]["FieldValue"]);
            var mfuartPackets = JArray.Parse(File.ReadAllText(Path.Combine(m_Root, "Mfuart-out_mfu.sysmon.json")));
            Assert.Equal(new[] { "3", "4" }, mfuartPackets.Select(p => (string)p["Fields"][0]["SubFields"][0]["FieldValue"]));
        }

        [Fact]
        public void AuxiliaryJsonReportIsWrittenBesideTheTaggedOutputFile()
        {
            var config = Config(LdbgParserCores.Auxiliary, AuxiliaryInput);

            var result = new LdbgParserImp().RunJson(config);

            Assert.True(result.IsSuccessful, result.Message);
            var packets = JArray.Parse(File.ReadAllText(Path.Combine(m_Root, "Auxiliary-out_aux.sysmon.json")));
            Assert.Equal(new[] { "UMAC", "LMAC1" }, packets.Select(p => (string)p["SourceName"]));
            Assert.Equal("0x2b", (string)packets[1]["Fields"][1]["SubFields"][0]["FieldValue"]);
        }

        [Fact]
        public void BatchRunsEachConfigurationAndRejectsIncompleteOnes()
        {
            var noOutput = Config(LdbgParserCores.Wifi, WifiInput);
            noOutput.OutputFile = null;
            var configs = new[] { Config(LdbgParserCores.Wifi, WifiInput), null, noOutput, Config(LdbgParserCores.Mfuart, MfuartInput) };

            var results = new LdbgParserImp().Run(configs);

            Assert.Equal(new[] { "Configuration is null", "No output file", null, null }, results.Select(r => r.Item2.Message));
            Assert.Equal(new[] { false, false, true, true }, results.Select(r => r.Item2.IsSuccessful));
            Assert.Equal(1, results[2].Item2.PacketTypeCountDict["LMAC uSniffer"]);
            Assert.Equal(2, results[3].Item2.PacketTypeCountDict["MFUART SW"]);
            Assert.True(File.Exists(results[3].Item1.OutputFile));
        }

        [Fact]
        public void MemoryLayoutMapsAreReadFromBothListings()
        {
            File.WriteAllText(Path.Combine(m_DevTrace, "a.lst"),
                "GLOB 0x00801010 0x00801000 g_counter\nFUNC 0x00000108 0x00000100 lmac_main\n  (00000102) bl lmac_init\n");
            File.WriteAllText(Path.Combine(m_DevTrace, "umac_fw.lst"), "FUNC 0x00000204 0x00000200 umac_main\n");

            var data = new MemoryLayoutDataProvider().GetAllMemoryLayoutData(new DirectoryInfo(m_DevTrace));

            Assert.Equal("g_counter", data.LmacMemoryLayoutDataMaps.LowAddressToGlobalVarName[0x00801000]);
            // Program counters are stored halved (bit 0 is the instruction-length flag).
            Assert.Equal(new uint[] { 0x80, 0x81, 0x82, 0x83 }, data.LmacMemoryLayoutDataMaps.Pc2Func.Keys.OrderBy(k => k));
            Assert.Equal("bl lmac_init", data.LmacMemoryLayoutDataMaps.Pc2AsmLine[0x81]);
            Assert.Equal("umac_main", data.UmacMemoryLayoutDataMaps.Pc2Func[0x101]);
            Assert.Empty(data.UmacMemoryLayoutDataMaps.LowAddressToGlobalVarName);
        }

        [Fact]
        public void BlankLinesBetweenPacketsAreSkipped()
        {
            var wifi = Config(LdbgParserCores.Wifi, WifiInput + "EEC58183\n00002000\n00000006\n00070008\n\nEEC58183\n00003000\n00000007\n00070008\n\n");
            var mfuart = Config(LdbgParserCores.Mfuart, MfuartInput + "\nEEAE1082\n00004000\n00000509\n");
            var auxiliary = Config(LdbgParserCores.Auxiliary, AuxiliaryInput + "\nEEA42002\n10020018\n0000002C\n");

            var wifiResult = new LdbgParserImp().Run(wifi);
            var mfuartResult = new LdbgParserImp().Run(mfuart);
            var auxiliaryResult = new LdbgParserImp().Run(auxiliary);

            Assert.True(wifiResult.IsSuccessful, wifiResult.Message + wifiResult.Exception);
            Assert.Equal(3, wifiResult.PacketTypeCountDict["LMAC uSniffer"]);
            Assert.True(mfuartResult.IsSuccessful, mfuartResult.Message + mfuartResult.Exception);
            Assert.Equal(3, mfuartResult.PacketTypeCountDict["MFUART SW"]);
            Assert.Equal(3, auxiliaryResult.PacketTypeCountDict["AUX I PERIPH"]);
        }

        [Fact]
        public void BlankLineInsideTheFirstPacketDoesNotStopTheParse()
        {
            var wifi = Config(LdbgParserCores.Wifi, "EEC58183\n00000800\n\n00000004\nEEC58183\n00001000\n00000005\n00070008\n");
            var mfuart = Config(LdbgParserCores.Mfuart, "EEAE1082\n00001000\n\n" + MfuartInput);
            var auxiliary = Config(LdbgParserCores.Auxiliary, "EEA42002\n10020010\n\n" + AuxiliaryInput);

            var wifiResult = new LdbgParserImp().Run(wifi);
            var mfuartResult = new LdbgParserImp().Run(mfuart);
            var auxiliaryResult = new LdbgParserImp().Run(auxiliary);

            Assert.True(wifiResult.IsSuccessful, wifiResult.Message + wifiResult.Exception);
            Assert.Equal(2, wifiResult.PacketTypeCountDict["LMAC uSniffer"]);
            Assert.True(mfuartResult.IsSuccessful, mfuartResult.Message + mfuartResult.Exception);
            Assert.Equal(2, mfuartResult.PacketTypeCountDict["MFUART SW"]);
            Assert.True(auxiliaryResult.IsSuccessful, auxiliaryResult.Message + auxiliaryResult.Exception);
            Assert.Equal(3, auxiliaryResult.PacketTypeCountDict["AUX I PERIPH"]);
        }

        [Fact]
        public void IgnoreSizeCheckPrintsEverySurplusWord()
        {
            File.WriteAllText(Path.Combine(m_DevTrace, "usniffer_larc.h"), WifiHeader.Replace("} EVT_TEST_S;", "} EVT_TEST_S; //ignore_size_check"));
            // Timestamp, one word for the declared field and two words past it.
            var config = Config(LdbgParserCores.Wifi, "EEC58184\n00001000\n00000005\n000000A1\n000000A2\n");

            var result = new LdbgParserImp().Run(config);

            Assert.True(result.IsSuccessful, result.Message + result.Exception);
            var report = File.ReadAllText(config.OutputFile);
            Assert.Contains("generic                        0x000000a1", report);
            Assert.Contains("generic                        0x000000a2", report);
        }

        [Fact]
        public void MfuartListingWithWideGapAfterTheAddressIsRead()
        {
            var lst = Path.Combine(m_DevTrace, "mfuart.lst");
            var map = Path.Combine(m_DevTrace, "mfuart.map");
            File.WriteAllText(lst, "0000012c:  f000f800         bl lmac_init\n");
            File.WriteAllText(map, "");

            Assert.Equal("lmac_init()", new MfuartMemoryLayout(lst, map).GetDestFunc(0x12c));
        }

        [Fact]
        public void InputWithoutValidSignatureGivesNoPackets()
        {
            var text = Config(LdbgParserCores.Wifi, "DEADBEEF\n00000001\n12345678\n");
            var json = Config(LdbgParserCores.Mfuart, "EEC58183\n00001000\n");

            var textResult = new LdbgParserImp().Run(text);
            var jsonResult = new LdbgParserImp().RunJson(json);

            Assert.True(textResult.IsSuccessful);
            Assert.StartsWith("No debug packets found", textResult.Message);
            Assert.Empty(textResult.PacketTypeCountDict);
            Assert.False(File.Exists(text.OutputFile));
            Assert.False(jsonResult.IsSuccessful);
            Assert.StartsWith("No debug packets found", jsonResult.Message);
        }

        [Fact]
        public void MissingHeaderOrInputFileIsReported()
        {
            var noHeader = Config(LdbgParserCores.Mfuart, MfuartInput, Path.Combine(m_Root, "empty"));
            var noInput = Config(LdbgParserCores.Wifi, WifiInput);
            noInput.InputFiles = new[] { Path.Combine(m_Root, "missing.txt") };

            var noHeaderResult = new LdbgParserImp().Run(noHeader);
            var noInputResult = new LdbgParserImp().Run(noInput);

            // Without the header no event can be named, so every packet is counted invalid.
            Assert.True(noHeaderResult.IsSuccessful);
            Assert.Equal(0, noHeaderResult.ValidSamples);
            Assert.Equal(2, noHeaderResult.InvalidSamples);
            Assert.False(noInputResult.IsSuccessful);
            Assert.IsType<FileLoadException>(noInputResult.Exception);
        }
    }
}

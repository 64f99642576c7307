using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Evdaren.Data.Dbg;
using Evdaren.Data.Defs;
using Evdaren.Data.Fifo;
using Evdaren.Data.Formatter.Context;
using Evdaren.Data.Formatter.File.Text;
using Evdaren.Data.Memory;
using Evdaren.Data.Pci;
using Evdaren.Data.Region;
using Evdaren.Data.Software;
using Evdaren.Data.Tlv.Parser;
using Evdaren.Data.Tlv.Parser.Collection.Extensions;
using Evdaren.Data.Tlv.Types;
using Xunit;

namespace EvdarenData.Tests
{
    /// <summary>
    /// Each test gets a new instance and so its own temp folder, which Dispose deletes with
    /// everything written into it.
    /// </summary>
    public class TextAndTlvTests : IDisposable
    {
        private readonly string m_Dir = Directory.CreateTempSubdirectory("evdaren").FullName;

        public void Dispose() => Directory.Delete(m_Dir, true);

        /// <summary>
        /// Formats one region into the "lst" subfolder and returns the paths of the files written.
        /// </summary>
        private string[] Format(IFwRegionData data, FwYoyoDbgRegionTypes type, string name, IYoyoDumpSwInfo swInfo = null)
        {
            var region = DumpFileTests.Region(type, name, data);
            var files = new EvdarenDataToTextFileFormatter(swInfo).FormatEvdarenDataToTextFile(new YoyoFileFormatterContext
            {
                DirectoryPath = Path.Combine(m_Dir, "lst"),
                DumpData = region
            }).ToArray();
            return files;
        }

        [Fact]
        public void WritesRegionsAsListFiles()
        {
            // The words are 4 bytes wide, so the second word of the entry at 0x100 is listed at
            // 0x104.
            var memoryFile = Format(new FwMemoryRegionData { MemoryData = new[] { new MemoryDataEntry { Address = 0x100, Data = new uint[] { 1, 2 } } } },
                FwYoyoDbgRegionTypes.FwTlvDebugRegionTypeDeviceMemory, "mem").Single();
            Assert.Equal(Path.Combine(m_Dir, "lst", "mem.lst"), memoryFile);
            var memoryLines = File.ReadAllLines(memoryFile);
            Assert.Contains("RegionType=9", memoryLines);
            Assert.Contains("0x00000104=0x00000002", memoryLines);

            var swInfo = new YoyoDumpSwInfo { BuildTag = "tag", DebugMonitorMode = DebugBufferLocation.Sram };
            var dbgmLines = File.ReadAllLines(Format(new DbgmFwRegionData
            {
                HeaderData = new DbgmHeaderData(8, 0x40, 1, 8, 0, 0, 1),
                DbgmDataBytes = new byte[] { 1, 0, 0, 0, 2, 0, 0, 0 }
            }, FwYoyoDbgRegionTypes.FwTlvDebugRegionTypeInternalBuffer, "dbgm", swInfo).Single());
            Assert.Contains("Size=0x00000008", dbgmLines);
            Assert.Contains("basePtr=0x00000040", dbgmLines);
            Assert.Contains("BuildTag=tag", dbgmLines);
            // The second group of four bytes, 02 00 00 00, reads little-endian as the word
            // 0x00000002.
            Assert.Contains("0x00000002", dbgmLines);

            // The "$" in the name is replaced by each FIFO index, so indexes 3 and 4 give txf3.lst
            // and txf4.lst.
            var txFiles = Format(new FwTxFiFoRegionData
            {
                FiFoDataEntries = new[] { 3u, 4u }.Select(i => new FiFoDataEntry { FifoIndex = i, Registers = new[] { new FifoRegisterDataEntry { Value = 7, FifoName = "RdPtr" } }, FifoData = new byte[4] }).ToList()
            }, FwYoyoDbgRegionTypes.FwTlvDebugRegionTypeDeviceTxFifo, "txf$");
            Assert.Equal(new[] { "txf3.lst", "txf4.lst" }, txFiles.Select(Path.GetFileName));
            // The register is written as "rdPtr" although it was given as "RdPtr".
            Assert.Contains("rdPtr=0x00000007", File.ReadAllLines(txFiles[0]));

            // The bytes 86 80 34 12 read little-endian as 0x12348086, and the low half, 0x8086, is
            // what the VendorId lines show.
            var pciLines = File.ReadAllLines(Format(new PciIOsfRegionData { PciIOsfConfigData = new PciIOsfData { Data = new byte[] { 0x86, 0x80, 0x34, 0x12 } } },
                FwYoyoDbgRegionTypes.FwTlvDebugRegionTypePciIOsfConfig, "pci").Single());
            Assert.Contains("0x00000000=0x12348086", pciLines);
            // The VendorId line is expected exactly three times in this file.
            Assert.Equal(3, pciLines.Count(line => line == "VendorId: 0x8086"));
        }

        [Fact]
        public void WritesNoFileForAnEmptyOrUnknownRegion()
        {
            // Null region data writes no file and does not even create the "lst" folder.
            Assert.Empty(Format(null, FwYoyoDbgRegionTypes.FwTlvDebugRegionTypeDeviceMemory, "none"));
            Assert.False(Directory.Exists(Path.Combine(m_Dir, "lst")));
        }

        [Fact]
        public void ParsesFirmwareTlvsAndSkipsUnknownTypes()
        {
            var tlv = new List<byte>();
            // A record of unknown type 0x7ABC0000 with 4 zero bytes comes first; the parser must
            // step over it by its length.
            tlv.AddRange(BitConverter.GetBytes(0x7ABC0000));
            tlv.AddRange(BitConverter.GetBytes(4));
            tlv.AddRange(new byte[4]);
            var info = new List<byte>();
            info.AddRange(BitConverter.GetBytes(1u));
            info.AddRange(BitConverter.GetBytes(0u));
            info.AddRange(BitConverter.GetBytes(3u));
            // The name takes 64 bytes: "cfg" and 61 zero bytes, so the payload is 3 * 4 + 64 = 76
            // bytes.
            info.AddRange(Encoding.UTF8.GetBytes("cfg").Concat(new byte[61]));
            tlv.AddRange(BitConverter.GetBytes(0x01000005));
            tlv.AddRange(BitConverter.GetBytes(info.Count));
            tlv.AddRange(info);

            var structs = TlvDataParser.CreateNew().GetAllTlvStructs(tlv);

            var dbgInfo = Assert.IsType<FwTlvTypeDbgInfo>(structs.Single());
            Assert.Equal((3u, "cfg", "FW_TLV_DEBUG_INFO_API_S_VER_1"), (dbgInfo.ImageType, dbgInfo.DebugConfigName, dbgInfo.StructType));
            var flat = structs.ToFlatList().Single();
            // The type is shown without zero padding, while imageType is padded to eight hex
            // digits.
            Assert.Equal("0x1000005", flat["type"]);
            Assert.Equal("0x00000003", flat["imageType"]);
            // Empty input gives an empty list, not an error.
            Assert.Empty(TlvDataParser.CreateNew().GetAllTlvStructs(new byte[0]));
        }

        /// <summary>
        /// A config set of header and one field has no addresses; a record with a negative length
        /// ends the parse with the records read before it.
        /// </summary>
        [Fact]
        public void ParsesAShortConfigSetAndStopsAtANegativeLength()
        {
            var tlv = new List<byte>();
            tlv.AddRange(BitConverter.GetBytes(0x0100000A));
            // The length 12 covers exactly three words, with the third being TimePoint 7, so no
            // addresses follow.
            tlv.AddRange(BitConverter.GetBytes(12));
            tlv.AddRange(BitConverter.GetBytes(1u));
            tlv.AddRange(BitConverter.GetBytes(0u));
            tlv.AddRange(BitConverter.GetBytes(7u));
            tlv.AddRange(BitConverter.GetBytes(0x7ABC0000));
            // Length -8 on the next record: the parse has to stop here and keep the config set.
            tlv.AddRange(BitConverter.GetBytes(-8));

            // Run on another thread with a 10 s limit, so a parser that loops on the negative
            // length fails the test instead of hanging it.
            var parse = Task.Run(() => TlvDataParser.CreateNew().GetAllTlvStructs(tlv));

            Assert.True(parse.Wait(10000));
            var configSet = Assert.IsType<FwTlvTypeDbgConfigSet>(parse.Result.Single());
            Assert.Equal(7u, configSet.TimePoint);
            Assert.Empty(configSet.Addresses);
        }
    }
}

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Evdaren.Data.Dbg;
using Evdaren.Data.DbgBuffer;
using Evdaren.Data.Defs;
using Evdaren.Data.ErrorTable;
using Evdaren.Data.ErrorTable.Provider;
using Evdaren.Data.ErrorTable.Versions;
using Evdaren.Data.Fifo;
using Evdaren.Data.Formatter.File.Dump;
using Evdaren.Data.Formatter.File.Dump.Data;
using Evdaren.Data.ImageParser.Parser;
using Evdaren.Data.ImageParser.YoyoImageDetector;
using Evdaren.Data.Map;
using Evdaren.Data.Memory;
using Evdaren.Data.Memory.Special;
using Evdaren.Data.Notification;
using Evdaren.Data.Pci;
using Evdaren.Data.Pci.Data.Ver2;
using Evdaren.Data.Pci.Extensions;
using Evdaren.Data.Region;
using Evdaren.Data.Software;
using Xunit;

namespace EvdarenData.Tests
{
    public class DumpFileTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so each test gets its own folder, and Dispose
        /// deletes it with all its files.
        /// </summary>
        private readonly string m_Dir = Directory.CreateTempSubdirectory("evdaren").FullName;

        public void Dispose() => Directory.Delete(m_Dir, true);

        private string PathOf(string name) => Path.Combine(m_Dir, name);

        /// <summary>
        /// Region id 7 and descriptor version 1 are fixed for every region built here.
        /// </summary>
        internal static YoyoDumpData<T> Region<T>(FwYoyoDbgRegionTypes type, string name, T data, int subType = 0, int subTypeVer = 0) => new YoyoDumpData<T>
        {
            RegionHeader = new YoyoRegionHeader
            {
                RegionType = (int)type,
                RegionSubType = subType,
                RegionSubTypeVer = subTypeVer,
                RegionId = 7,
                HeaderDescriptor = new YoyoRegionHeaderDescriptor { Version = 1, RegionName = name }
            },
            Data = data
        };

        private static List<YoyoDumpData<IFwRegionData>> Parse(string path) =>
            YoyoImageParser.CreateNew().GetAllYoyoDataFromDumpFile(path).ToList();

        private static T Single<T>(IEnumerable<YoyoDumpData<IFwRegionData>> regions) => regions.Select(r => r.Data).OfType<T>().Single();

        [Fact]
        public void ParsesHandBuiltMemoryRegion()
        {
            var region = new List<byte>();
            void Int(int value) => region.AddRange(BitConverter.GetBytes(value));
            Int(1); Int(0); Int(1); Int(4);
            region.AddRange(Encoding.ASCII.GetBytes("mem\0"));
            // With these bytes the region reads back as name "mem" and one block at 0x1000 holding
            // 0x11 and 0x22.
            Int(8); Int(0x1000); Int(0); Int(0x11); Int(0x22);

            var file = new List<byte>();
            file.AddRange(BitConverter.GetBytes(YoyoDefs.WifiYoyoMagicNumber));
            // The length counts the whole file: 8 bytes of magic and length, 8 of region type and
            // length, then the 40-byte region, 56 in all.
            file.AddRange(BitConverter.GetBytes(8 + 8 + region.Count));
            file.AddRange(BitConverter.GetBytes((int)FwYoyoDbgRegionTypes.FwTlvDebugRegionTypeDeviceMemory));
            file.AddRange(BitConverter.GetBytes(region.Count));
            file.AddRange(region);
            File.WriteAllBytes(PathOf("hand.dump"), file.ToArray());

            var parsed = Parse(PathOf("hand.dump")).Single();

            Assert.Equal("mem", parsed.RegionHeader.HeaderDescriptor.RegionName);
            var memory = Assert.IsType<FwMemoryRegionData>(parsed.Data).MemoryData.Single();
            Assert.Equal(0x1000u, memory.Address);
            Assert.Equal(new uint[] { 0x11, 0x22 }, memory.Data);
        }

        [Fact]
        public void DetectsTheDumpKindFromTheMagicNumber()
        {
            var formatter = new YoyoDataToDumpFileFormatter(new YoyoDataToTlvFormatter());
            // Files with no regions are written only to test detection by magic number.
            formatter.SaveWifiData(PathOf("w.dump"));
            formatter.SaveBtData(PathOf("b.dump"));
            formatter.SaveMfuartData(PathOf("m.dump"));
            File.WriteAllBytes(PathOf("other.bin"), new byte[] { 1, 2, 3, 4, 5, 6, 7, 8 });
            var detector = YoyoDumpImageDetector.CreateNew();

            Assert.True(detector.IsWifiYoyoDumpImage(PathOf("w.dump")));
            Assert.False(detector.IsBtYoyoDumpImage(PathOf("w.dump")));
            Assert.True(detector.IsBtYoyoDumpImage(PathOf("b.dump")));
            Assert.True(detector.IsMfuartYoyoDumpImage(PathOf("m.dump")));
            Assert.False(detector.IsYoyoDumpImage(PathOf("other.bin")));
            // A missing file is reported as not a dump rather than throwing.
            Assert.False(detector.IsYoyoDumpImage(PathOf("missing.dump")));
            // A Bluetooth dump with no regions parses to an empty list.
            Assert.Empty(Parse(PathOf("b.dump")));
        }

        [Fact]
        public void WritesRegionsAndReadsThemBack()
        {
            var formatter = new YoyoDataToDumpFileFormatter(new YoyoDataToTlvFormatter());
            var swInfo = new YoyoDumpSwInfo
            {
                BuildTag = "tag-1", HwType = 0x34, HwStep = 2, PhyJacket = true, TriggerReason = 9,
                ExternalYoyoFile = nameof(ExternalYoyoFileStatus.Exist), ExpectedRegionIDs = new byte[] { 1, 3 },
                DebugMonitorMode = DebugBufferLocation.Dram
            };
            swInfo.ImageTypesToImageNamesMap.Add(Tuple.Create(FwTlvDebugImageType.Lmac, "lmac_cfg"));
            formatter.AddSwInfoData(new YoyoDumpDescriptorData<IYoyoDumpSwInfo>
            {
                HeaderDescriptor = new YoyoRegionHeaderDescriptor { Version = 1, RegionName = "dump_info" },
                Data = swInfo
            });
            formatter.AddMemoryDataFromDumpDescriptor(new YoyoDumpDescriptorData<IEnumerable<MemoryDataEntry>>
            {
                HeaderDescriptor = new YoyoRegionHeaderDescriptor { Version = 1, RegionName = "mem" },
                Data = new[] { new MemoryDataEntry { Address = 0x1000, Data = new uint[] { 1, 2 } } }
            });
            formatter.AddMapData(Region<IFwMapRegionData>(FwYoyoDbgRegionTypes.FwTlvDebugRegionTypeCsr, "csr",
                new FwMapRegionData { MapData = new[] { new MapDataEntry { Address = 0x2000, Value = 5 }, new MapDataEntry { Address = 0x3000, Value = 6 } } }));
            formatter.AddFwNotificationData(Region<IFwNotificationRegionData>(FwYoyoDbgRegionTypes.FwTlvDebugRegionTypeFwRspOrNotification, "notif",
                new FwNotificationRegionData { GroupId = 1, CmdId = 2, NotificationData = new byte[] { 1, 2, 3, 4, 5, 6 } }));
            // Ten words valued 1 to 10: Valid reads the first, ErrorId the second, LastCommand the
            // tenth.
            var lmacTable = FwErrorTableProvider.CreateNew().GetErrorTable<LmacErrorTableVersion4>(0x8000, Enumerable.Range(1, 10).SelectMany(i => BitConverter.GetBytes((uint)i)));
            formatter.AddErrorTableData(Region(FwYoyoDbgRegionTypes.FwTlvDebugRegionTypeLmacErrorTable, "lmac_err", lmacTable));
            // Nine words valued i * 3, so ErrorId, read as the second word, is expected to be 6.
            var tcmTable = FwErrorTableProvider.CreateNew().GetErrorTable<TcmErrorTableVersion1>(0x9000, Enumerable.Range(1, 9).SelectMany(i => BitConverter.GetBytes((uint)i * 3)));
            formatter.AddErrorTableDataAsSpecialDeviceMemory(Region(FwYoyoDbgRegionTypes.FwTlvDebugRegionTypeSpecialDeviceMemory, "tcm_err", tcmTable));
            // Bytes 0 to 47. VendorId reads the first two bytes little-endian, 0x00 then 0x01,
            // which gives 0x0100.
            var pciBytes = Enumerable.Range(0, 48).Select(i => (byte)i).ToArray();
            formatter.AddPciIOsfConfigData(Region<IPciIOsfRegionData>(FwYoyoDbgRegionTypes.FwTlvDebugRegionTypePciIOsfConfig, "pci",
                new PciIOsfRegionData { PciIOsfConfigData = new PciIOsfData { Data = pciBytes } }));
            formatter.AddFifoData(Region<IFwFifoRegionData>(FwYoyoDbgRegionTypes.FwTlvDebugRegionTypeDeviceRxFifo, "rxf",
                new FwRxFiFoRegionData { FiFoDataEntries = new[] { new FiFoDataEntry { FifoIndex = 1, Registers = new[] { new FifoRegisterDataEntry { Address = 0xA, Value = 0xB } }, FifoData = new byte[] { 9, 8, 7, 6 } } } }));
            formatter.AddFifoConfigData(Region<IFwRxFifoConfigRegion>(FwYoyoDbgRegionTypes.FwTlvDebugRegionTypeDevicePeripheryMac, "rxf_config",
                new FwRxFifoConfigRegion { MapData = Enumerable.Range(0, 5).Select(i => new MapDataEntry { Address = 0x500 + (uint)i * 4, Value = 0x100 + (uint)i }).ToList() }));
            formatter.SaveData(PathOf("all.dump"));

            var regions = Parse(PathOf("all.dump"));

            var info = Single<IYoyoDumpSwInfo>(regions);
            Assert.Equal((0x34, true, false, "tag-1", 9), (info.HwType, info.PhyJacket, info.PhyCdb, info.BuildTag, info.TriggerReason));
            Assert.Equal(new byte[] { 1, 3 }, info.ExpectedRegionIDs);
            Assert.Equal(DebugBufferLocation.Dram, info.DebugMonitorMode);
            Assert.Equal(Tuple.Create(FwTlvDebugImageType.Lmac, "lmac_cfg"), info.ImageTypesToImageNamesMap.Single());

            var memory = Single<IFwMemoryRegionData>(regions).MemoryData.Single();
            Assert.Equal(0x1000u, memory.Address);
            Assert.Equal(new uint[] { 1, 2 }, memory.Data);

            Assert.Equal(new[] { (0x2000u, 5u), (0x3000u, 6u) }, Single<IFwMapRegionData>(regions).MapData.Select(m => (m.Address, m.Value)));

            var notification = Single<IFwNotificationRegionData>(regions);
            Assert.Equal((1u, 2u), (notification.GroupId, notification.CmdId));
            Assert.Equal(new byte[] { 1, 2, 3, 4, 5, 6 }, notification.NotificationData);

            var errorTables = regions.Select(r => r.Data).OfType<IFwErrorTableRegionData>().ToList();
            var lmac = Assert.IsType<LmacErrorTableVersion4>(errorTables.Single(t => t.ErrorTable is LmacErrorTableVersion4).ErrorTable);
            Assert.Equal((1u, 2u, 10u), (lmac.Valid, lmac.ErrorId, lmac.LastCommand));
            var tcm = errorTables.Single(t => t.ErrorTable is TcmErrorTableVersion1);
            Assert.Equal((0x9000u, 6u), (tcm.MemoryData.Address, ((TcmErrorTableVersion1)tcm.ErrorTable).ErrorId));

            var pci = Single<IPciIOsfRegionData>(regions).PciIOsfConfigData;
            Assert.Equal(pciBytes, pci.Data.ToArray());
            Assert.Equal((ushort)0x0100, pci.CastAs<IPciIOsfDataStructVer2>().VendorId);

            var rxFifo = Single<IFwRxFifoRegionData>(regions).FiFoDataEntries.Single();
            Assert.Equal((1u, 0xAu, 0xBu), (rxFifo.FifoIndex, rxFifo.Registers.Single().Address, rxFifo.Registers.Single().Value));
            Assert.Equal(new byte[] { 9, 8, 7, 6 }, rxFifo.FifoData);

            var rxConfig = Single<IFwRxFifoConfigRegion>(regions).TxFifoConfigParams.Single();
            Assert.Equal((0u, 0x100u, 0x101u, 0x104u), (rxConfig.FifoIndex, rxConfig.FifoParams.BaseAddress, rxConfig.FifoParams.Size, rxConfig.FifoRegisterDataEntry.FencePtr));
        }

        [Fact]
        public void ReadsRegionSubTypeAndItsVersion()
        {
            var formatter = new YoyoDataToDumpFileFormatter(new YoyoDataToTlvFormatter());
            formatter.AddDebugMonitorData(Region<IDbgmFwRegionData>(FwYoyoDbgRegionTypes.FwTlvDebugRegionTypeDramBuffer, "dram", new DbgmFwRegionData
            {
                HeaderData = new DbgmHeaderData(0, 0, 3, 8, 2, 4, 1),
                DbgmDataBytes = new byte[] { 1, 0, 0, 0, 2, 0, 0, 0 }
            }, subType: 1, subTypeVer: 0x0203));
            formatter.SaveData(PathOf("dram.dump"));

            var region = Parse(PathOf("dram.dump")).Single();

            Assert.Equal((3, 1, 0x0203), (region.RegionHeader.RegionType, region.RegionHeader.RegionSubType, region.RegionHeader.RegionSubTypeVer));
            var dbgm = Assert.IsType<DbgmFwRegionData>(region.Data);
            Assert.Equal((int)Evdaren.Data.Tlv.Types.Enum.AllocationIds.FwTlvDebugAllocationIdDbgc1, dbgm.HeaderData.AllocationId);
            Assert.Equal((3, 8, 2, 4), (dbgm.HeaderData.DbgWrapsCount, dbgm.HeaderData.BufferSize, dbgm.HeaderData.CurrentFragment, dbgm.HeaderData.CurrentFragmentOffset));
            Assert.Equal(new uint[] { 1, 2 }, dbgm.DbgmData);
        }

        [Fact]
        public void DebugBufferConfigSetsTheInternalBufferPointers()
        {
            var formatter = new YoyoDataToDumpFileFormatter(new YoyoDataToTlvFormatter());
            formatter.AddDebugMonitorData(Region<IDbgmFwRegionData>(FwYoyoDbgRegionTypes.FwTlvDebugRegionTypeInternalBuffer, "sram", new DbgmFwRegionData
            {
                HeaderData = new DbgmHeaderData(0, 0x40, 0, 4, 0, 0, 1),
                DbgmDataBytes = new byte[] { 1, 2, 3, 4 }
            }));
            var config = DebugBufferProviderTests.VersionTwoConfig();
            // After parsing, the internal buffer's header takes its write pointer (0x1008), base
            // (0x1000) and wraps count (5) from this config's SRAM settings. Its buffer size of 4
            // stays from the region.
            formatter.AddDebugBufferConfigDataAsSpecialDeviceMemory(Region<IDebugBufferFwRegionData>(FwYoyoDbgRegionTypes.FwTlvDebugRegionTypeSpecialDeviceMemory, "dbg_cfg", config));
            formatter.SaveData(PathOf("sram.dump"));

            var regions = Parse(PathOf("sram.dump"));

            Assert.Equal(config, Single<IDebugBufferFwRegionData>(regions));
            var header = Single<IDbgmFwRegionData>(regions).HeaderData;
            Assert.Equal((0x1008, 0x1000, 5, 4), (header.DbgWritePointer, header.DbgBasePointer, header.DbgWrapsCount, header.BufferSize));
        }

        [Fact]
        public void TxFifoConfigRebuildsTheTxFifosFromMemory()
        {
            var formatter = new YoyoDataToDumpFileFormatter(new YoyoDataToTlvFormatter());
            formatter.AddMemoryDataFromDumpDescriptor(new YoyoDumpDescriptorData<IEnumerable<MemoryDataEntry>>
            {
                HeaderDescriptor = new YoyoRegionHeaderDescriptor { Version = 1, RegionName = "smem" },
                Data = new[] { new MemoryDataEntry { Address = 0x4000, Data = new uint[] { 0x11111111, 0x22222222, 0x33333333 } } }
            });
            formatter.AddFifoData(Region<IFwFifoRegionData>(FwYoyoDbgRegionTypes.FwTlvDebugRegionTypeDeviceTxFifo, "txf",
                new FwTxFiFoRegionData { FiFoDataEntries = new[] { new FiFoDataEntry { FifoIndex = 0, Registers = new FifoRegisterDataEntry[0] } } }));
            formatter.AddFifoConfigData(Region<IFwTxFifoConfigRegion>(FwYoyoDbgRegionTypes.FwTlvDebugRegionTypeSpecialDeviceMemory, "txf_cfg", new FwTxFifoConfigRegion
            {
                SpecialMemoryType = (int)Evdaren.Data.Memory.Special.Defs.SpecialDeviceAddrTypes.FwTlvDebugRegionSpecialDeviceAddrTypeLmac1TxfConfig,
                BaseAddress = 0x6000,
                Size = 0x18,
                TxFifoConfigParams = new[]
                {
                    new FifoConfigParams { FifoParams = new FifoParams { BaseAddress = 0x4004, Size = 8 }, FifoRegisterDataEntry = new FifoPointers { WrPtr = 1, HBusWrPtr = 2, RdPtr = 3, FencePtr = 4 } }
                }
            }));
            formatter.SaveData(PathOf("txf.dump"));

            var regions = Parse(PathOf("txf.dump"));

            var config = Single<IFwTxFifoConfigRegion>(regions);
            Assert.Equal((0x6000u, 0x18u), (config.BaseAddress, config.Size));
            var fifo = Single<IFwTxFifoRegionData>(regions).FiFoDataEntries.Single();
            Assert.Equal(new uint[] { 0x22222222, 0x33333333 }, new[] { BitConverter.ToUInt32(fifo.FifoData.ToArray(), 0), BitConverter.ToUInt32(fifo.FifoData.ToArray(), 4) });
            Assert.Equal(new uint[] { 1, 2, 3, 4 }, fifo.Registers.Select(r => r.Value));
        }

        [Fact]
        public void RejectsFilesThatAreNotDumpsOrAreCut()
        {
            // A zero magic number with a plausible length of 8 is rejected as not a dump.
            File.WriteAllBytes(PathOf("bad.dump"), new byte[] { 0, 0, 0, 0, 8, 0, 0, 0 });
            Assert.Throws<InvalidDataException>(() => Parse(PathOf("bad.dump")));

            var formatter = new YoyoDataToDumpFileFormatter(new YoyoDataToTlvFormatter());
            formatter.AddMapData(Region<IFwMapRegionData>(FwYoyoDbgRegionTypes.FwTlvDebugRegionTypeCsr, "csr",
                new FwMapRegionData { MapData = new[] { new MapDataEntry { Address = 0x2000, Value = 5 } } }));
            formatter.SaveData(PathOf("full.dump"));
            var bytes = File.ReadAllBytes(PathOf("full.dump"));

            // Cutting the file at 22 bytes ends it inside the first region, which raises an
            // argument exception.
            File.WriteAllBytes(PathOf("cut.dump"), bytes.Take(22).ToArray());
            Assert.ThrowsAny<ArgumentException>(() => Parse(PathOf("cut.dump")));

            var negative = (byte[])bytes.Clone();
            // Byte 12 holds the first region's length, after the magic, file length and region
            // type. A negative length is rejected.
            BitConverter.GetBytes(-1).CopyTo(negative, 12);
            File.WriteAllBytes(PathOf("negative.dump"), negative);
            Assert.Throws<InvalidDataException>(() => Parse(PathOf("negative.dump")));
        }

        [Fact]
        public void RejectsFifoWithMoreRegistersThanItsLength()
        {
            var formatter = new YoyoDataToDumpFileFormatter(new YoyoDataToTlvFormatter());
            formatter.AddFifoData(Region<IFwFifoRegionData>(FwYoyoDbgRegionTypes.FwTlvDebugRegionTypeDeviceRxFifo, "rxf",
                new FwRxFiFoRegionData { FiFoDataEntries = new[] { new FiFoDataEntry { FifoIndex = 0, Registers = new[] { new FifoRegisterDataEntry() }, FifoData = new byte[0] } } }));
            formatter.SaveData(PathOf("fifo.dump"));
            var bytes = File.ReadAllBytes(PathOf("fifo.dump"));
            // the register count follows the region header (16 + name "rxf\0") and the entry length and index
            BitConverter.GetBytes(2).CopyTo(bytes, 8 + 8 + 16 + 4 + 8);
            File.WriteAllBytes(PathOf("fifo.dump"), bytes);

            Assert.Throws<InvalidDataException>(() => Parse(PathOf("fifo.dump")));
        }
    }
}

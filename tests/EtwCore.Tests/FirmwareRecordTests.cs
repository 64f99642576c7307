using System;
using System.Collections.Generic;
using System.Linq;
using Etw.Core.Api.Buffer;
using Etw.Core.Api.Extensions.Data.FwData.VersionSix;
using Etw.Core.Api.WiFi.Data.FwData.General;
using Etw.Core.Api.WiFi.Data.FwData.VersionFive.Dbg;
using Etw.Core.Api.WiFi.Data.FwData.VersionFive.DeviceMemory;
using Etw.Core.Api.WiFi.Data.FwData.VersionFour.Dbg;
using Etw.Core.Api.WiFi.Data.FwData.VersionFour.DeviceMemory;
using Etw.Core.Api.WiFi.Data.FwData.VersionFour.GenericDebug;
using Etw.Core.Api.WiFi.Data.FwData.VersionFour.Scan;
using Etw.Core.Api.WiFi.Data.FwData.VersionSeven.Region;
using Etw.Core.Api.WiFi.Data.FwData.VersionSeven.Software;
using Etw.Core.Api.WiFi.Data.FwData.VersionSeven.Tlv;
using Etw.Core.Api.WiFi.Data.FwData.VersionSix.DeviceMemory;
using Etw.Core.Api.WiFi.Data.FwData.VersionSix.Region;
using Etw.Core.Api.WiFi.Data.FwData.VersionSix.Software;
using Etw.Core.Api.WiFi.Data.FwData.VersionSix.Tlv;
using Etw.Core.Api.WiFi.DataConverter;
using Etw.Core.Api.WiFi.DataProvider.Factory;
using Evdaren.Data.Memory;
using Evdaren.Data.Software;
using Xunit;
using static EtwCore.Tests.EventFiles;
using BtFactory = Etw.Core.Api.BT.DataProvider.Factory.EtwDataProviderFactory;
using BtDumpDbgInfo = Etw.Core.Api.BT.Data.FwData.BTVersionOne.Dbg.DumpDbgInfo;

namespace EtwCore.Tests
{
    public class FirmwareRecordTests
    {
        private static readonly DateTime Time = new DateTime(2024, 1, 2, 3, 4, 5);

        /// <summary>
        /// Every buffer shares one timestamp and empty payloads. Only the id, version and data
        /// bytes differ between records.
        /// </summary>
        private static IEtwBuffer Buffer(int id, int version, params object[] fields)
        {
            return new EtwBuffer { Id = id, Version = version, SysDateTime = Time, Data = Bytes(fields), Payloads = new Dictionary<string, object>() };
        }

        /// <summary>
        /// Record 20 is the source, then the byte length of the TLV data, then the data. Tlv(6, 1,
        /// 5u, 4u, 0xAABBCCDDu) has a length of 12.
        /// </summary>
        private static IEtwBuffer Tlv(int version, uint source, params object[] tlvData) =>
            Buffer(20, version, source, (uint)Bytes(tlvData).Length, Bytes(tlvData));

        /// <summary>
        /// Record 21 carries reason 77, so it joins the record group of the other reason-77
        /// buffers. The region name "mem" is its last field.
        /// </summary>
        private static IEtwBuffer RegionHeader(int version, int regionType) =>
            Buffer(21, version, Header(77), 3, 4, regionType, 0, 0, 8, 1, "mem");

        /// <summary>
        /// Record 22 puts the data's byte length before the data. Chunk(6, 3, 1, 1u, 2u) writes a
        /// length of 8.
        /// </summary>
        private static IEtwBuffer Chunk(int version, int triggerId, uint index, params object[] data) =>
            Buffer(22, version, Header(77), triggerId, 4, index, Bytes(data).Length, Bytes(data));

        /// <summary>
        /// Header, build date, tag, uCode type and sub type, HW step and type, RF id flavor, dash, step and type, MAC versions.
        /// </summary>
        private static object[] SoftwareCommon() =>
            new object[] { Header(77), (byte)2, (byte)1, (short)2024, "tag", (byte)1, (byte)2, (byte)3, (short)0x10, (byte)4, (byte)5, (byte)6, (short)0x20, 1, 2, 3, 4 };

        [Fact]
        public void VersionFour_GroupsRecordsUnderTheirDebugOrTriggerEventByReason()
        {
            // Record 100 opens the group for reason 5 and record 110 opens a separate
            // generic-debug group. The reason-5 dump after the scan record still joins the first
            // group, and the reason-42 dump is not among its dumps.
            var buffers = new[]
            {
                Buffer(100, 4, Header(5), 0, 0),
                Buffer(1, 4, Header(5), 0x10, 0x20, 1, 4, new byte[] { 1, 2, 3, 4 }),
                Buffer(110, 4, Header(9), 3u),
                Buffer(1, 4, Header(5), 0x30, 0x20, 2, 4),
                Buffer(1, 4, Header(42), 0x40, 0x20, 3, 4),
            };

            var events = EtwDataProviderFactory.CreateNew().GetEtwDataProviderVersionFour(buffers).GetAllEvents().ToList();

            Assert.Equal(2, events.Count);
            Assert.IsNotType<GenericDebugEventInfoFacade>(events[0].Key);
            var dumps = events[0].Value[1].Cast<DumpDbgInfo>().ToList();
            Assert.Equal(new[] { 0x10, 0x30 }, dumps.Select(d => d.HeaderData.DbgWritePointer));
            Assert.Equal(new byte[] { 1, 2, 3, 4 }, dumps[0].Buffer);
            Assert.IsType<GenericDebugEventInfoFacade>(events[1].Key);
            Assert.IsType<ScanCompleteInfo>(Assert.Single(events[1].Value[110]));
        }

        [Fact]
        public void VersionFive_ReadsVersionFiveRecordsAndTheVersionSixSharedMemory()
        {
            var buffers = new[]
            {
                Buffer(100, 4, Header(5), 0, 0),
                Buffer(1, 5, Header(5), 0x10, 0x20, 1, 7, 0x18, 4, new byte[] { 9 }),
                Buffer(10, 6, Header(5), 0x40001000, 0x100, 0, 0, 0x2000, 0x10, 0, 0, 0),
            };

            var events = EtwDataProviderFactory.CreateNew().GetEtwDataProviderVersionFive(buffers).GetAllEvents();

            var group = Assert.Single(events).Value;
            var dump = Assert.IsType<DumpDbgInfoVersionFive>(Assert.Single(group[1]));
            Assert.Equal((7, 0x18), (dump.HeaderData.PrevDbgWrapsCount, dump.HeaderData.PrevDbgWritePointer));
            Assert.Equal(new byte[] { 9 }, dump.Buffer);
            var sharedMemory = Assert.IsType<DumpSharedMemVersionFiveConfigurationInfo>(Assert.Single(group[10]));
            Assert.Equal(0x1000, sharedMemory.SharedMemAdd);
        }

        [Fact]
        public void VersionFour_ReadsDeviceMemoryFieldsRightAfterTheHeader()
        {
            var buffers = new[]
            {
                Buffer(100, 4, Header(5), 0, 0),
                Buffer(6, 4, Header(5), 2, 0x2000, 4, new byte[] { 1, 2, 3, 4 }),
            };

            var group = Assert.Single(EtwDataProviderFactory.CreateNew().GetEtwDataProviderVersionFour(buffers).GetAllEvents()).Value;

            var memory = Assert.IsType<DumpDeviceMemoryInfo>(Assert.Single(group[6]));
            Assert.Equal((MemoryType.Smem, 4), (memory.Header.MemoryType, memory.Header.MemorySize));
            Assert.Equal(new byte[] { 1, 2, 3, 4 }, memory.DataBytes);
        }

        [Fact]
        public void VersionFive_SharedMemoryReadsEachLmacsTxFifoSizeAndCount()
        {
            var buffers = new[]
            {
                Buffer(100, 4, Header(5), 0, 0),
                // Per LMAC: Tx FIFO address and size, Rx FIFO 1 address and size, Tx FIFO count, Tx FIFO sizes.
                Buffer(10, 5, Header(5), 0x1000, 0x100, 0, 0, 0, 0, 0, 0, 2,
                    0x1010, 0x10, 0x1020, 0x20, 1, 0x30,
                    0x1040, 0x10, 0x1050, 0x20, 2, 0x60, 0x70),
            };

            var group = Assert.Single(EtwDataProviderFactory.CreateNew().GetEtwDataProviderVersionFive(buffers).GetAllEvents()).Value;

            var lmacs = Assert.IsType<DumpSharedMemVersionFiveConfigurationInfo>(Assert.Single(group[10])).LmacSharedMem;
            Assert.Equal(new[] { (0x1010, 0x1020, 0x20), (0x1040, 0x1050, 0x20) }, lmacs.Select(l => (l.TxFiFoAddress, l.RxFiFo1Address, l.RxFiFo1Size)));
            Assert.Equal(new[] { new[] { 0x30 }, new[] { 0x60, 0x70 } }, lmacs.Select(l => l.TxFifosAddrArray));
        }

        [Fact]
        public void VersionSix_OpensARecordPerTlvSourceSetAndGathersItsRegions()
        {
            // The two region headers and the chunks with trigger id 3 give one region with two
            // chunks. The chunk with trigger id 9 is not among them. The last TLV repeats source
            // 1, so it opens a second record.
            var buffers = new[]
            {
                RegionHeader(6, 1),
                Tlv(6, 1, 5u, 4u, 0xAABBCCDDu),
                Tlv(6, 2, 6u, 0u),
                RegionHeader(6, 1),
                Chunk(6, 3, 0, 0x1000u),
                Chunk(6, 3, 1, 1u, 2u),
                Chunk(6, 9, 1, 5u),
                Buffer(25, 6, SoftwareCommon().Concat(new object[] { 1, 0 }).ToArray()),
                Buffer(10, 6, Header(77), 0x1000, 0x100, 0, 0, 0, 0, 0, 0, 0),
                Tlv(6, 1, 7u, 0u),
            };

            var events = EtwDataProviderFactory.CreateNew().GetEtwDataProviderVersionSix(buffers).GetAllEvents().ToList();

            Assert.Equal(2, events.Count);
            var record = events[0].Value;
            Assert.Equal(77, events[0].Key.EventReason);
            // TLV buffers carry no common header. Their reason 77 is expected to come from the
            // record they were grouped into.
            Assert.All(record[20], tlv => Assert.Equal(77, tlv.EventReason));
            var entries = record[20].Cast<FwTlvData>().ToTlvDataEntries().ToList();
            Assert.Equal(new[] { (1u, 5u, 4u), (2u, 6u, 0u) }, entries.Select(e => (e.Source, e.Type, e.Length)));
            // The uint 0xAABBCCDD is stored little-endian, so the TLV value reads DD CC BB AA.
            Assert.Equal(new byte[] { 0xDD, 0xCC, 0xBB, 0xAA }, entries[0].Value);
            var region = Assert.IsType<RegionEntry>(Assert.Single(record[43]));
            Assert.Equal((77, "mem", 2), (region.EventReason, region.RegionHeader.YoyoHeader.HeaderDescriptor.RegionName, region.Chunks.Count()));
            var software = Assert.IsType<YoyoDumpDeviceSwInfo>(Assert.Single(record[25]));
            Assert.Equal(("tag", 0x10, 0x20, true, 77), (software.SwInfoData.BuildTag, software.SwInfoData.HwType, software.SwInfoData.RfIdType, software.SwInfoData.PhyJacket, software.SwInfoData.TriggerReason));
            Assert.IsType<SharedMemVersionSixConfigurationInfo>(Assert.Single(record[10]));
            Assert.Single(events[1].Value[20]);
        }

        [Fact]
        public void VersionSix_ARepeatedTlvSourceOpensARecordThatTakesTheNextSource()
        {
            // The second source-1 TLV opens a new record, and the source-2 TLV joins that record,
            // which gives counts of 1 and 2.
            var buffers = new[] { Tlv(6, 1, 5u, 0u), Tlv(6, 1, 6u, 0u), Tlv(6, 2, 7u, 0u) };

            var events = EtwDataProviderFactory.CreateNew().GetEtwDataProviderVersionSix(buffers).GetAllEvents();

            Assert.Equal(new[] { 1, 2 }, events.Select(e => e.Value[20].Count()));
        }

        [Fact]
        public void ToTlvDataEntries_MergesAnEntrySplitOverRecordsOfOneSource()
        {
            // The first record declares length 8 but carries only 4 value bytes. The next record
            // of the same source has no type or length, and its 4 bytes complete the entry.
            var buffers = new[] { Tlv(6, 1, 5u, 8u, 0x11111111u), Tlv(6, 1, 0x22222222u) };
            var tlvs = EtwDataProviderFactory.CreateNew().GetEtwDataProviderVersionSix(buffers).GetAllEvents()
                .SelectMany(e => e.Value[20]).Cast<FwTlvData>();

            var entry = Assert.Single(tlvs.ToTlvDataEntries());

            Assert.Equal((5u, 8u), (entry.Type, entry.Length));
            Assert.Equal(Bytes(0x11111111u, 0x22222222u), entry.Value);
            // An empty sequence gives no entries rather than an error.
            Assert.Empty(Enumerable.Empty<FwTlvData>().ToTlvDataEntries());
        }

        [Fact]
        public void VersionSeven_RecordsBecomeDumpRegionContexts()
        {
            // Five (image type, name) pairs. The last one, type 5 with "image5", is checked.
            var imageEntries = Enumerable.Range(1, 5).SelectMany(i => new object[] { i, $"image{i}" });
            // Year 2024, month 2, then a field that does not appear in the expected time, then day
            // 3, hour 4, minute 5, second 6 and millisecond 7.
            var dumpTime = new object[] { (ushort)2024, (ushort)2, (ushort)0, (ushort)3, (ushort)4, (ushort)5, (ushort)6, (ushort)7 };
            var buffers = new[]
            {
                Tlv(6, 1, 5u, 0u),
                Tlv(7, 1, 5u, 0u),
                Tlv(7, 2, 6u, 0u),
                RegionHeader(7, 9),
                Chunk(7, 3, 0, 0x1000u),
                Chunk(7, 3, 1, 1u, 2u),
                Buffer(25, 7, SoftwareCommon().Concat(new object[] { (byte)1 }).Concat(imageEntries).Concat(new object[] { 0, 1 }).Concat(dumpTime).ToArray()),
            };

            var record = Assert.Single(EtwDataProviderFactory.CreateNew().GetEtwDataProviderVersionSix(buffers).GetAllEvents());
            Assert.All(record.Value[20], tlv => Assert.IsType<FwTlvDataVersionSeven>(tlv));
            Assert.IsType<RegionEntryVersionSeven>(Assert.Single(record.Value[43]));
            Assert.Equal(new DateTime(2024, 2, 3, 4, 5, 6, 7), record.Key.SystemDateTime);
            var software = Assert.IsType<YoyoDumpDeviceSwInfoVersionSeven>(Assert.Single(record.Value[25]));
            Assert.Equal((FwTlvDebugImageType)5, software.SwInfoData.ImageTypesToImageNamesMap.Last().Item1);
            Assert.Equal("image5", software.SwInfoData.ImageTypesToImageNamesMap.Last().Item2);

            var contexts = GenericInfosToTextContextConverter.CreateNew()
                .ConvertGenericInfoToTextContext("out", record.Value.Values.SelectMany(i => i)).ToList();

            Assert.All(contexts, c => Assert.Equal("out", c.DirectoryPath));
            var memory = Assert.IsAssignableFrom<IFwMemoryRegionData>(contexts.Single(c => c.DumpData.RegionHeader.HeaderDescriptor.RegionName == "mem").DumpData.Data);
            var block = Assert.Single(memory.MemoryData);
            Assert.Equal(0x1000u, block.Address);
            Assert.Equal(new uint[] { 1, 2 }, block.Data);
            var swInfo = Assert.IsType<YoyoDumpSwInfo>(contexts.Single(c => c.DumpData.RegionHeader.HeaderDescriptor.RegionName == "dump_info").DumpData.Data);
            Assert.Equal(("tag", true, true), (swInfo.BuildTag, swInfo.PhyCdb, swInfo.DebugMonitorMode == (DebugBufferLocation)1));
        }

        [Fact]
        public void VersionSix_RejectsBuffersOfOtherVersions()
        {
            // The version check happens when the provider is created, before any events are
            // enumerated.
            Assert.Throws<NotSupportedException>(() => EtwDataProviderFactory.CreateNew().GetEtwDataProviderVersionSix(new[] { Tlv(5, 1) }));
        }

        [Fact]
        public void Bt_GroupsRecordsUnderTheDebugEventOfTheirReason()
        {
            // Bluetooth records have no 20-byte common header. The reason is the third int (5
            // here), and the record with reason 6 has no debug event and is not in the group.
            var buffers = new[]
            {
                Buffer(100, 4, 0, 0, 5, 0, 0, 0, 0),
                Buffer(1, 4, 0, 0, 5, 0x10, 0x20, 0x30, 0x40, new byte[] { 7 }),
                Buffer(1, 4, 0, 0, 6, 0x10, 0x20, 0x30, 0x40),
            };

            var events = BtFactory.CreateNew().GetEtwDataProviderVersionFour(buffers).GetAllEvents();

            var group = Assert.Single(events).Value;
            var dump = Assert.IsType<BtDumpDbgInfo>(Assert.Single(group[1]));
            Assert.Equal(5, dump.EventReason);
            Assert.Equal(new byte[] { 7 }, dump.Buffer);
            Assert.Single(group[100]);
        }
    }
}

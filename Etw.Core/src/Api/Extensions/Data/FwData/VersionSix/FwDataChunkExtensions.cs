/*
 * Turns a sequence of firmware debug data chunks and their region header into one typed region
 * object. ToFwRegionInfo checks that the header is version six or seven and that every chunk's
 * EventTypeAttribute carries the same version, then switches on the header's region type to pick a
 * builder. Most builders join the chunk payloads and read them as 32-bit words with BitConverter,
 * as address/value pairs, memory segments, FIFO records, error tables or raw buffers. Nothing is
 * kept between calls apart from the two header token constants. Unhandled region types, unmatched
 * versions and some malformed inputs give null, while others throw from BitConverter.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Etw.Core.Api.WiFi.Data.FwData.General.Attributes;
using Etw.Core.Api.WiFi.Data.FwData.VersionSix.Region.Chunk;
using Etw.Core.Api.WiFi.Data.FwData.VersionSix.Region.Defs;
using Etw.Core.Api.WiFi.Data.FwData.VersionSix.Region.Header;
using Evdaren.Data.Defs;
using Evdaren.Data.ErrorTable;
using Evdaren.Data.ErrorTable.Provider;
using Evdaren.Data.ErrorTable.Versions;
using Evdaren.Data.Memory;
using Evdaren.Data.Map;
using Evdaren.Data.Dbg;
using Evdaren.Data.DbgBuffer;
using Evdaren.Data.Fifo;
using Evdaren.Data.Notification;
using Evdaren.Data.Pci;
using Evdaren.Data.Pci.Data;
using Evdaren.Data.Region;
using Evdaren.Data.Memory.Special;
using Evdaren.Data.Memory.Special.Defs;

namespace Etw.Core.Api.Extensions.Data.FwData.VersionSix
{
    public static class FwDataChunkExtensions
    {
        /// <summary>
        /// Compared with the first chunk's ChunkIndex in GetFwDbgmRegion. A match with this value
        /// means the chunk holds full descriptor bytes, and a match with the next value means its
        /// first four bytes hold only an allocation id.
        /// </summary>
        internal static readonly uint DbgmHeaderTokenVer1 = 170;
        internal static readonly uint DbgmHeaderTokenVer2 = 171;

        /// <summary>
        /// Returns null when there are no chunks, when the header is neither version six nor seven,
        /// or when any chunk's version differs from the header's. Each chunk's runtime type is
        /// expected to carry EventTypeAttribute, because the version check reads it directly.
        /// </summary>
        public static IFwRegionData ToFwRegionInfo(this IEnumerable<FwDataChunk> chunks, FwRegionHeaderData headerData)
        {
            bool ChunksEqualToVersion(int version)
            {
                // A single chunk from another version makes this false, so mixed input yields null
                // rather than a partial region.
                return chunks.All(chunk => chunk.GetType().GetCustomAttribute<EventTypeAttribute>().Version == version);
            }

            if (chunks.Any())
            {
                // A version-six header whose chunks fail this check falls through to the
                // version-seven test, which then fails too and ends in null.
                if (headerData.IsVersionSix() && ChunksEqualToVersion(6))
                {
                    return chunks.ToFwRegionDataVersionSix(headerData);
                }

                if (headerData.IsVersionSeven() && ChunksEqualToVersion(7))
                {
                    return chunks.ToFwRegionDataVersionSeven(headerData);
                }
            }

            return null;
        }

        private static IFwRegionData ToFwRegionDataVersionSix(this IEnumerable<FwDataChunk> chunks, FwRegionHeaderData headerData)
        {
            // The raw region type is cast to the version-six enum. Values that no case below lists
            // return null.
            var fwDbgRegionTypesVersionSix = (FwDbgRegionTypesVersionSix)headerData.YoyoHeader.RegionType;

            switch (fwDbgRegionTypesVersionSix)
            {
                case FwDbgRegionTypesVersionSix.FwDebugTlvRegionTypeDeviceMemory:
                case FwDbgRegionTypesVersionSix.FwDebugTlvRegionTypeDramImr:
                    // The header's RegionId is passed as the memory type stored on the resulting
                    // region.
                    return chunks.GetFwMemoryRegion<FwMemoryRegionData>((uint) headerData.YoyoHeader.RegionId);

                case FwDbgRegionTypesVersionSix.FwDebugTlvRegionTypeVm:
                    return chunks.GetFwMemoryRegion<FwVirtualMemoryRegionData>((uint) headerData.YoyoHeader.RegionId);

                case FwDbgRegionTypesVersionSix.FwDebugTlvRegionTypeDevicePeripheryMac:
                case FwDbgRegionTypesVersionSix.FwDebugTlvRegionTypeDevicePeripheryPhy:
                case FwDbgRegionTypesVersionSix.FwDebugTlvRegionTypeDevicePeripheryAux:
                    return chunks.GetFwMapRegionPeriph();

                case FwDbgRegionTypesVersionSix.FwDebugTlvRegionTypeCsr:
                    return chunks.GetFwMapRegionCsr();

                case FwDbgRegionTypesVersionSix.FwDebugTlvRegionTypeDramBuffer:
                case FwDbgRegionTypesVersionSix.FwDebugTlvRegionTypeInternalBuffer:
                    // The flag is true only for the internal buffer type, and it makes
                    // GetFwDbgmRegion force the allocation id to 4.
                    return chunks.GetFwDbgmRegion(fwDbgRegionTypesVersionSix == FwDbgRegionTypesVersionSix.FwDebugTlvRegionTypeInternalBuffer);

                case FwDbgRegionTypesVersionSix.FwDebugTlvRegionTypeDeviceTxFifo:
                    return chunks.GetFwTxFifoRegion();

                case FwDbgRegionTypesVersionSix.FwDebugTlvRegionTypeDeviceRxFifo:
                    return chunks.GetFwRxFifoRegion();

                case FwDbgRegionTypesVersionSix.FwDebugTlvRegionTypeLmacErrorTable:
                    return chunks.GetFwErrorTableRegion<LmacErrorTableVersion4>();

                case FwDbgRegionTypesVersionSix.FwDebugTlvRegionTypeUmacErrorTable:
                    return chunks.GetFwErrorTableRegion<UmacErrorTableVersion2>();
            }

            return null;
        }

        private static IFwRegionData ToFwRegionDataVersionSeven(this IEnumerable<FwDataChunk> chunks, FwRegionHeaderData headerData)
        {
            // Version seven reuses the version-six mappings and adds notification, PCI, special
            // device memory and firmware debug buffer regions.
            var fwYoyoDbgRegionTypes = (FwYoyoDbgRegionTypes)headerData.YoyoHeader.RegionType;

            switch (fwYoyoDbgRegionTypes)
            {
                case FwYoyoDbgRegionTypes.FwDebugTlvRegionTypeDeviceMemory:
                case FwYoyoDbgRegionTypes.FwDebugTlvRegionTypeDramImr:
                    return chunks.GetFwMemoryRegion<FwMemoryRegionData>((uint)headerData.YoyoHeader.RegionId);

                case FwYoyoDbgRegionTypes.FwDebugTlvRegionTypeVm:
                    return chunks.GetFwMemoryRegion<FwVirtualMemoryRegionData>((uint)headerData.YoyoHeader.RegionId);

                case FwYoyoDbgRegionTypes.FwDebugTlvRegionTypeDevicePeripheryMac:
                case FwYoyoDbgRegionTypes.FwDebugTlvRegionTypeDevicePeripheryAdr:
                    {
                        // The name comparison is ordinal and case-sensitive. Only a region named
                        // exactly "rxf_config" is parsed as RX FIFO configuration, and every other
                        // MAC or ADR periphery region becomes an address/value map.
                        return headerData.YoyoHeader.HeaderDescriptor.RegionName == "rxf_config"
                            ? chunks.GetFwRxFifoConfigRegion()
                            : chunks.GetFwMapRegionPeriph();
                    }

                case FwYoyoDbgRegionTypes.FwDebugTlvRegionTypeDevicePeripheryPhy:
                case FwYoyoDbgRegionTypes.FwDebugTlvRegionTypeDevicePeripheryAux:
                case FwYoyoDbgRegionTypes.FwDebugTlvRegionTypeDevicePeripheryFh:
                case FwYoyoDbgRegionTypes.FwDebugTlvRegionTypeDevicePeripheryPeriphBusMonitorAndDumpSniffer:
                    return chunks.GetFwMapRegionPeriph();

                case FwYoyoDbgRegionTypes.FwDebugTlvRegionTypeCsr:
                    return chunks.GetFwMapRegionCsr();

                case FwYoyoDbgRegionTypes.FwDebugTlvRegionTypeDramBuffer:
                case FwYoyoDbgRegionTypes.FwDebugTlvRegionTypeInternalBuffer:
                    return chunks.GetFwDbgmRegion(fwYoyoDbgRegionTypes == FwYoyoDbgRegionTypes.FwDebugTlvRegionTypeInternalBuffer);

                case FwYoyoDbgRegionTypes.FwDebugTlvRegionTypeDeviceTxFifo:
                    return chunks.GetFwTxFifoRegion();

                case FwYoyoDbgRegionTypes.FwDebugTlvRegionTypeDeviceRxFifo:
                    return chunks.GetFwRxFifoRegion();

                case FwYoyoDbgRegionTypes.FwDebugTlvRegionTypeLmacErrorTable:
                    return chunks.GetFwErrorTableRegion<LmacErrorTableVersion4>();

                case FwYoyoDbgRegionTypes.FwDebugTlvRegionTypeUmacErrorTable:
                    return chunks.GetFwErrorTableRegion<UmacErrorTableVersion2>();

                case FwYoyoDbgRegionTypes.FwDebugTlvRegionTypeUcodeNotification:
                    return chunks.GetFwNotificationRegion();

                case FwYoyoDbgRegionTypes.FwDebugTlvRegionTypePciIOsf:
                    return chunks.GetPciIOsfRegion();

                case FwYoyoDbgRegionTypes.FwDebugTlvRegionTypeSpecialDeviceMemory:
                    return GetRegionFromSpecialDeviceMemory(headerData.YoyoHeader, chunks);

                case FwYoyoDbgRegionTypes.FwDebugTlvRegionTypeFwDbgBuffer:
                    return chunks.GetFwDbgmRegionFromDbgiSram();
            }

            return null;
        }

        /// <summary>
        /// Expects exactly two chunks: the first holds a SpecialDeviceMemoryData descriptor and the
        /// second holds the payload, so any other count returns null. The descriptor's
        /// SpecialAddrType selects the parser. Error-table types also need the descriptor's
        /// StructVersion to equal the number passed below, which is 2 for UmacError, 4 for the LMAC
        /// ucode and base types, and 1 for the rest.
        /// </summary>
        private static IFwRegionData GetRegionFromSpecialDeviceMemory(YoyoRegionHeader yoyoRegionHeader, IEnumerable<FwDataChunk> chunks)
        {
            if (!chunks.Any() || chunks.Count() != 2) return null;
            var firstChunkData = chunks.First();

            var specialDeviceMemoryData =
                new SpecialDeviceMemoryData(firstChunkData.ChunkData.ToArray());
            switch ((SpecialDeviceAddrTypes) specialDeviceMemoryData.SpecialAddrType)
            {
                case SpecialDeviceAddrTypes.UmacError:
                    {
                        return chunks.GetNewChunkErrorTableRegion<UmacErrorTableVersion2>(specialDeviceMemoryData,
                            firstChunkData, 2);
                    }
                case SpecialDeviceAddrTypes.LmacUcode:
                case SpecialDeviceAddrTypes.LmacFwBase:
                    {
                        return chunks.GetNewChunkErrorTableRegion<LmacErrorTableVersion4>(specialDeviceMemoryData,
                            firstChunkData, 4);
                    }
                case SpecialDeviceAddrTypes.LmacTxf:
                case SpecialDeviceAddrTypes.UmacTxf:
                case SpecialDeviceAddrTypes.LmacScd:
                    {
                        // Skip(1).First() is the second chunk, the same one that ElementAt(1)
                        // selects in the next case.
                        return specialDeviceMemoryData.GetFwTxFifoConfigRegion(chunks.Skip(1).First());
                    }
                case SpecialDeviceAddrTypes.LmacDebugBuffer:
                    {
                        return GetBufferFwRegionData(specialDeviceMemoryData, chunks.ElementAt(1));
                    }
                case SpecialDeviceAddrTypes.LmacRcm:
                case SpecialDeviceAddrTypes.UmacRmc:
                    {
                        return chunks.GetNewChunkErrorTableRegion<RcmErrorTableVersion1>(specialDeviceMemoryData,
                            firstChunkData, 1);
                    }
                case SpecialDeviceAddrTypes.LmacUnknown1:
                case SpecialDeviceAddrTypes.LmacUnknown2:
                    {
                        return chunks.GetNewChunkErrorTableRegion<TcmErrorTableVersion1>(specialDeviceMemoryData,
                            firstChunkData, 1);
                    }
                default:
                    {
                        // Only the second chunk is parsed as memory. If its ChunkIndex is 0, its
                        // first word becomes a segment address and that segment has no data.
                        // Otherwise its words go into a segment whose address keeps its default
                        // value.
                        return chunks.Skip(1)
                            .GetFwMemoryRegion<FwMemoryRegionData>((uint) yoyoRegionHeader.RegionId);
                    }
            }
        }

        /// <summary>
        /// Reads the chunks as address/value pairs and derives Size as the pair count times 4; for
        /// example, 3 pairs give 12. Any exception during parsing, including a short buffer,
        /// returns null. The parsed RX information is stored in the TxFifoConfigParams property.
        /// </summary>
        private static IFwRxFifoConfigRegion GetFwRxFifoConfigRegion(this IEnumerable<FwDataChunk> chunks)
        {
            try
            {
                var mapData = chunks.GetFwDataEntries();
                var fifoConfigInfoVer1 = new RxFifoConfigInfoVer1(mapData);
                return new FwRxFifoConfigRegion
                {
                    MapData = mapData,
                    Size = (uint)(mapData.Count * 4),
                    TxFifoConfigParams = fifoConfigInfoVer1.FifoConfigInfo
                };
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// The special memory type, base address and size come from the descriptor in the first
        /// chunk, and only the FIFO configuration is parsed from the given chunk's bytes. Any
        /// exception returns null.
        /// </summary>
        private static IFwTxFifoConfigRegion GetFwTxFifoConfigRegion(this SpecialDeviceMemoryData specialDeviceMemoryData,
            FwDataChunk chunk)
        {
            try
            {
                var memoryData = chunk.ChunkData.ToArray();
                var fifoConfigInfoVer1 = new TxFifoConfigInfoVer1(memoryData);
                return new FwTxFifoConfigRegion
                {
                    SpecialMemoryType = (int) specialDeviceMemoryData.SpecialAddrType,
                    BaseAddress = specialDeviceMemoryData.BaseAddress,
                    Size = specialDeviceMemoryData.SizeInBytes,
                    TxFifoConfigParams = fifoConfigInfoVer1.FifoConfigInfo
                };
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Returns null for no chunks. Otherwise it exposes all payloads joined in chunk order,
        /// with the first chunk's EventReason.
        /// </summary>
        private static IPciIOsfRegionData GetPciIOsfRegion(this IEnumerable<FwDataChunk> chunks)
        {
            if (!chunks.Any())
            {
                return null;
            }

            // SelectMany without ToArray is deferred, so the chunks are enumerated again each time
            // Data is read.
            var pciBytes = chunks.SelectMany(c => c.ChunkData);
            var eventReason = chunks.First().EventReason;

            return new PciIOsfRegionData
            {
                EventReason = eventReason,
                PciIOsfConfigData = new PciIOsfData
                {
                    Data = pciBytes
                }
            };
        }

        /// <summary>
        /// The joined bytes start with the command id in bytes 0 to 3 and the group id in bytes 4
        /// to 7, and the rest is notification data. Fewer than 8 bytes make BitConverter throw.
        /// </summary>
        private static IFwNotificationRegionData GetFwNotificationRegion(this IEnumerable<FwDataChunk> chunks)
        {
            if (!chunks.Any())
            {
                return null;
            }

            var chunksBytes = chunks.SelectMany(c => c.ChunkData).ToArray();
            var eventReason = chunks.First().EventReason;
            var cmdId = BitConverter.ToUInt32(chunksBytes, 0);
            var groupId = BitConverter.ToUInt32(chunksBytes, 4);

            return new FwNotificationRegionData
            {
                EventReason = eventReason,
                GroupId = groupId,
                CmdId = cmdId,
                NotificationData = chunksBytes.Skip(8)
            };
        }

        /// <summary>
        /// Parses only when there is exactly one chunk. Any other count returns a region with an
        /// empty entry list.
        /// </summary>
        private static IFwRxFifoRegionData GetFwRxFifoRegion(this IEnumerable<FwDataChunk> chunks)
        {
            var fiFoDataEntries = new List<FiFoDataEntry>();
            // The region holds this same list instance, so entries that FillFifoDataCollection
            // adds later appear in the returned region.
            var regionData = new FwRxFiFoRegionData {FiFoDataEntries = fiFoDataEntries};

            if (chunks.Count() != 1) return regionData;

            new[] { chunks.First() }.FillFifoDataCollection(ref fiFoDataEntries);
            
            return regionData;
        }

        /// <summary>
        /// Unlike the RX path, all TX chunks are joined and parsed as one record stream.
        /// </summary>
        private static IFwTxFifoRegionData GetFwTxFifoRegion(this IEnumerable<FwDataChunk> chunks)
        {
            var fiFoDataEntries = new List<FiFoDataEntry>();
            var regionData = new FwTxFiFoRegionData {FiFoDataEntries = fiFoDataEntries};

            chunks.FillFifoDataCollection(ref fiFoDataEntries);

            return regionData;
        }

        /// <summary>
        /// Layout: the first word is the register-pair count N, bytes 4 to 7 are not read, and
        /// records start at byte 8. Each record is a FIFO index followed by N address/value pairs,
        /// which is 4 + 8N bytes. With N = 2, a record is 20 bytes: index at 8, pairs at 12/16 and
        /// 20/24, and the next record at 28. An empty buffer or a partial last record makes
        /// BitConverter throw.
        /// </summary>
        private static void FillFifoDataCollection(this IEnumerable<FwDataChunk> chunks,
            ref List<FiFoDataEntry> fiFoDataEntries)
        {
            var dataBytes = chunks.SelectMany(c => c.ChunkData).ToArray();

            var dataColumnCount = BitConverter.ToUInt32(dataBytes, 0);
            var chunkSizeInBytes = (int) dataColumnCount * 2 * 4 + 4;

            for (int i = 8; i < dataBytes.Length; i += chunkSizeInBytes)
            {
                var registersData = new List<FifoRegisterDataEntry>();
                var fifoData = new FiFoDataEntry
                {
                    FifoIndex = BitConverter.ToUInt32(dataBytes, i),
                    Registers = registersData
                };

                // j takes the odd word positions 1, 3, 5 and so on, so word j is an address and
                // word j+1 is its value.
                for (int j = 1; j <= dataColumnCount * 2; j += 2)
                {
                    var fifoRegisterData = new FifoRegisterDataEntry
                    {
                        Address = BitConverter.ToUInt32(dataBytes, i + j * 4),
                        Value = BitConverter.ToUInt32(dataBytes, i + (j + 1) * 4)
                    };

                    registersData.Add(fifoRegisterData);
                }

                fiFoDataEntries.Add(fifoData);
            }
        }

        /// <summary>
        /// With more than one chunk, the first is treated as a header and left out of the data even
        /// when its ChunkIndex matches neither token. With exactly one chunk, its whole payload is
        /// data and the descriptor is built from empty bytes. First() throws on an empty sequence.
        /// </summary>
        private static IDbgmFwRegionData GetFwDbgmRegion(this IEnumerable<FwDataChunk> chunks, bool isInternalBuffer)
        {
            var zeroChunk = chunks.First();
            var chunksCount = chunks.Count();

            DbgmHeaderDataDescriptor headerDataDescriptor;

            if (chunksCount > 1)
            {
                if (zeroChunk.ChunkIndex == DbgmHeaderTokenVer1)
                {
                    headerDataDescriptor = new DbgmHeaderDataDescriptor(zeroChunk.ChunkData.ToArray());
                    // For the internal buffer, any parsed allocation id other than -1 is replaced
                    // by a descriptor built from the value 4.
                    if (isInternalBuffer && headerDataDescriptor.AllocationId != -1)
                    {
                        headerDataDescriptor = new DbgmHeaderDataDescriptor(4);
                    }
                }
                else if (zeroChunk.ChunkIndex == DbgmHeaderTokenVer2)
                {
                    // In this format the header chunk's first four bytes are read as a signed
                    // allocation id, and internal buffers always end up with 4.
                    var allocId = BitConverter.ToInt32(zeroChunk.ChunkData.ToArray(), 0);
                    if (isInternalBuffer && allocId != 4)
                    {
                        allocId = 4;
                    }

                    headerDataDescriptor = new DbgmHeaderDataDescriptor(allocId);
                }
                else
                {
                    headerDataDescriptor = new DbgmHeaderDataDescriptor(Enumerable.Empty<byte>().ToArray());
                }
            }
            else
            {
                headerDataDescriptor = new DbgmHeaderDataDescriptor(Enumerable.Empty<byte>().ToArray());
            }

            // Skips the header chunk except in the single-chunk case. The count cannot be 0 here,
            // because First() above would already have thrown.
            var i = chunksCount != 1 ? 1 : 0;

            var dbgmDataBytes = chunks.Skip(i)
                .SelectMany(c => c.ChunkData).ToArray();

            return new DbgmFwRegionData
            {
                HeaderData = new DbgmHeaderData(headerDataDescriptor, dbgmDataBytes.Length),
                DbgmDataBytes = dbgmDataBytes,
                EventReason = zeroChunk.EventReason
            };
        }

        /// <summary>
        /// The first chunk is always dropped and never parsed. The header uses fixed values except
        /// for the data length, and AllocationId is set to 0.
        /// </summary>
        private static IDbgmFwRegionData GetFwDbgmRegionFromDbgiSram(this IEnumerable<FwDataChunk> chunks)
        {
            var zeroChunk = chunks.First();

            var dbgmDataBytes = chunks.Skip(1)
                .SelectMany(c => c.ChunkData).ToArray();

            return new DbgmFwRegionData
            {
                HeaderData = new DbgmHeaderData(0, 0, 0, dbgmDataBytes.Length, 0,0, 1)
                {
                    AllocationId = 0
                },
                DbgmDataBytes = dbgmDataBytes,
                EventReason = zeroChunk.EventReason,
            };
        }

        /// <summary>
        /// Reads the joined payload as consecutive (address, value) word pairs. For example, 16
        /// bytes give two entries: address at 0 with value at 4, and address at 8 with value at 12.
        /// An odd number of words makes the final value read throw.
        /// </summary>
        private static List<MapDataEntry> GetFwDataEntries(this IEnumerable<FwDataChunk> chunks)
        {
            var mapData = new List<MapDataEntry>();
            var dataBytes = chunks.SelectMany(c => c.ChunkData).ToArray();

            for (int i = 0; i < dataBytes.Length; i += 4)
            {
                var address = BitConverter.ToUInt32(dataBytes, i);
                // This step plus the loop's own step move 8 bytes per pair.
                i += 4;
                var value = BitConverter.ToUInt32(dataBytes, i);

                mapData.Add(new MapDataEntry
                {
                    Address = address,
                    Value = value
                });
            }

            return mapData;
        }

        private static IFwMapRegionData GetFwMapRegionPeriph(this IEnumerable<FwDataChunk> chunks)
        {
            var mapData = chunks.GetFwDataEntries();

            return new FwMapRegionData
            {
                MapData = mapData
            };
        }

        /// <summary>
        /// A chunk whose ChunkDataSize is 4 and which has a following chunk supplies a start
        /// address. The words of that following chunk map to the start address plus their byte
        /// offset; for example, start 0x1000 gives 0x1000, 0x1004 and so on. Other chunks, and a
        /// final 4-byte chunk with nothing after it, are ignored.
        /// </summary>
        private static IFwMapRegionData GetFwMapRegionCsr(this IEnumerable<FwDataChunk> chunks)
        {
            var mapData = new List<MapDataEntry>();

            var mapRegion = new FwMapRegionData
            {
                MapData = mapData
            };

            var chunkList = chunks.ToList();
            for (int chunkPosition = 0; chunkPosition < chunkList.Count; ++chunkPosition)
            {
                // The test uses the declared ChunkDataSize, not the actual payload length.
                if (chunkList[chunkPosition].ChunkDataSize == 4 && chunkPosition + 1 < chunkList.Count)
                {
                    var address = BitConverter.ToUInt32(chunkList[chunkPosition].ChunkData.ToArray(), 0);
                    // Advancing here makes the data chunk be consumed, so it is never tested as an
                    // address chunk, even when it is itself 4 bytes.
                    chunkPosition++;
                    var dataBytes = chunkList[chunkPosition].ChunkData.ToArray();

                    for (int dataItr = 0; dataItr < dataBytes.Length; dataItr += 4)
                    {
                        var value = BitConverter.ToUInt32(dataBytes, dataItr);

                        var data = new MapDataEntry
                        {
                            Address = address + (uint) dataItr,
                            Value = value
                        };

                        mapData.Add(data);
                    }
                }
            }

            return mapRegion;
        }

        /// <summary>
        /// A chunk with ChunkIndex 0 starts a new segment whose address is its first word, and the
        /// next chunk's words become that segment's data, whatever that chunk's index is. Other
        /// chunks append to the last segment. For example, index 0 with address 0x2000, then 8
        /// bytes, then 4 bytes give one segment at 0x2000 holding 3 words.
        /// </summary>
        private static IFwMemoryRegionData GetFwMemoryRegion<TFwMemoryDataType>(this IEnumerable<FwDataChunk> chunks, uint memoryType)
            where TFwMemoryDataType : FwMemoryRegionData, new()
        {
            var memoryRegion = new TFwMemoryDataType {MemoryType = memoryType, MemoryData = new List<MemoryDataEntry>()};
            MemoryDataEntry GetLastMemoryData()
            {
                // Lazily creates a segment with a default address when data arrives before any
                // address chunk. The casts rely on MemoryData being the List assigned above.
                if (!memoryRegion.MemoryData.Any())
                    ((List<MemoryDataEntry>) memoryRegion.MemoryData).Add(new MemoryDataEntry
                        { Data = new List<uint>()});
                return memoryRegion.MemoryData.Last();
            }

            var chunkList = chunks.ToList();
            for (int chunkPosition = 0; chunkPosition < chunkList.Count; ++chunkPosition)
            {
                var dataBytes = chunkList[chunkPosition].ChunkData.ToArray();

                if (chunkList[chunkPosition].ChunkIndex == 0)
                {
                    var address = BitConverter.ToUInt32(dataBytes, 0);
                    chunkPosition++;
                    ((List<MemoryDataEntry>) memoryRegion.MemoryData).Add(new MemoryDataEntry
                        {Address = address, Data = new List<uint>()});
                    // An address chunk at the end yields a segment with an address and no data.
                    if (chunkPosition == chunkList.Count)
                    {
                        dataBytes = Array.Empty<byte>();
                    }
                    else
                    {
                        dataBytes = chunkList[chunkPosition].ChunkData.ToArray();
                    }
                }

                var dataEntries = new List<uint>();
                
                for (int i = 0; i < dataBytes.Length; i += 4)
                {
                    dataEntries.Add(BitConverter.ToUInt32(dataBytes, i));
                }

                ((List<uint>) GetLastMemoryData().Data).AddRange(dataEntries);
            }

            return memoryRegion;
        }

        /// <summary>
        /// Skips chunks until the first whose ChunkDataSize is 4, and returns null if there is
        /// none. That chunk's first word is the table offset, and all later chunks, joined, are the
        /// table bytes handed to the error-table provider.
        /// </summary>
        private static IFwErrorTableRegionData GetFwErrorTableRegion<TErrorTableType>(this IEnumerable<FwDataChunk> chunks) where TErrorTableType : IErrorTable
        {
            var errorChunks = chunks.SkipWhile(c => c.ChunkDataSize != 4).ToList();

            if (!errorChunks.Any())
            {
                return null;
            }

            var tableOffset = BitConverter.ToUInt32(errorChunks.First().ChunkData.ToArray(), 0);
            var dataBytes = errorChunks.Skip(1).SelectMany(c => c.ChunkData).ToArray();

            return FwErrorTableProvider.CreateNew().GetErrorTable<TErrorTableType>(tableOffset, dataBytes);
        }

        /// <summary>
        /// Returns null unless the descriptor's StructVersion equals supportedVersion. On a match,
        /// it replaces the descriptor chunk with a synthetic chunk that carries BaseAddress +
        /// AddressOffset, for example 0x800000 + 0x10 = 0x800010. Because the synthetic chunk
        /// declares ChunkDataSize 4, GetFwErrorTableRegion stops there and reads the sum as the
        /// table offset.
        /// </summary>
        private static IFwErrorTableRegionData GetNewChunkErrorTableRegion<TErrorTableType>(this IEnumerable<FwDataChunk> chunks, 
            SpecialDeviceMemoryData specialDeviceMemoryData, 
            FwDataChunk firstChunkData, int supportedVersion) 
            where TErrorTableType : IErrorTable
        {
            if (specialDeviceMemoryData.StructVersion == supportedVersion)
            {
                var sizeChunk = new FwDataChunk
                {
                    TriggerId = firstChunkData.TriggerId,
                    RegionId = firstChunkData.RegionId,
                    ChunkDataSize = sizeof(uint),
                    ChunkIndex = firstChunkData.ChunkIndex,
                    ChunkData = BitConverter.GetBytes(specialDeviceMemoryData.BaseAddress + specialDeviceMemoryData.AddressOffset)
                };
                return new[] { sizeChunk }.Concat(chunks.Skip(1))
                    .GetFwErrorTableRegion<TErrorTableType>();
            }

            return null;
        }

        private static IDebugBufferFwRegionData GetBufferFwRegionData(SpecialDeviceMemoryData specialDeviceMemoryData,
            FwDataChunk fwDataChunk)
        {
            // The descriptor and the raw payload of the second chunk are passed unchanged to a new
            // provider instance.
            return DebugBufferFwRegionDataProvider.CreateNew().GetDebugBufferFwRegionData(specialDeviceMemoryData, fwDataChunk.ChunkData);
        }
    }
}

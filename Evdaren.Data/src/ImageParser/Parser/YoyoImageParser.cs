/*
 * Reads a binary debug dump file and turns it into a list of typed region objects. After checking
 * the file with the detector, it walks a sequence of records from offset 8, each with a 4-byte
 * type and a 4-byte length, and sends each record's bytes to a decoder chosen by region type.
 * Decoders cover memory ranges, register maps, FIFOs, error tables, notifications, PCI config,
 * debug-monitor buffers and a software-info header. One FIFO container lives for the whole parse:
 * FIFO config regions and device memory regions are registered in it as they are decoded. The
 * container is then handed to the post processor before the list is returned.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Text;
using System.Linq;
using Evdaren.Data.ErrorTable.Provider;
using Evdaren.Data.ErrorTable.Versions;
using Evdaren.Data.Software;
using Evdaren.Data.DbgBuffer;
using Evdaren.Data.Dbg;
using Evdaren.Data.Fifo;
using Evdaren.Data.Memory;
using Evdaren.Data.Memory.Special;
using Evdaren.Data.Memory.Special.Defs;
using Evdaren.Data.ImageParser.YoyoImageDetector;
using Evdaren.Data.Map;
using Evdaren.Data.Notification;
using Evdaren.Data.Pci;
using Evdaren.Data.Pci.Data;
using Evdaren.Data.Region;
using Evdaren.Data.Tlv.Types.Enum;
using Evdaren.Data.Fifo.Container;
using Evdaren.Data.Formatter.File.Dump.Data;
using Evdaren.Data.ImageParser.PostProcessor;
using Evdaren.Data.Defs;

namespace Evdaren.Data.ImageParser.Parser
{
    /// <summary>
    /// Stateless apart from the injected detector, so one instance can parse any number of files;
    /// each call creates its own container and result list.
    /// </summary>
    public class YoyoImageParser : IYoyoImageParser
    {
        /// <summary>
        /// Used only for the format check at the start of GetAllYoyoDataFromDumpFile.
        /// </summary>
        private readonly IYoyoDumpImageDetector m_LinuxDumpImageDetector;

        /// <summary>
        /// Default factory wiring in the standard detector; the internal constructor lets another
        /// detector be supplied instead.
        /// </summary>
        public static IYoyoImageParser CreateNew() => new YoyoImageParser(YoyoDumpImageDetector.CreateNew());

        internal YoyoImageParser(IYoyoDumpImageDetector yoyoDumpImageDetector) => m_LinuxDumpImageDetector = yoyoDumpImageDetector;

        /// <summary>
        /// Returns one entry per record except image-name records. Throws InvalidDataException when
        /// the detector rejects the file or when a length field is negative. Other malformed input,
        /// such as a truncated trailing record, surfaces as the exceptions thrown by BitConverter
        /// or the decoders.
        /// </summary>
        public IEnumerable<YoyoDumpData<IFwRegionData>> GetAllYoyoDataFromDumpFile(string dumpFilePath)
        {
            // The file is accepted if any one of the three detector checks passes; the whole file
            // is read only after that.
            if (!m_LinuxDumpImageDetector.IsWifiYoyoDumpImage(dumpFilePath) &&
                !m_LinuxDumpImageDetector.IsBtYoyoDumpImage(dumpFilePath) &&
                !m_LinuxDumpImageDetector.IsMfuartYoyoDumpImage(dumpFilePath))
            {
                throw new InvalidDataException($"{dumpFilePath} is not yoyo format");
            }

            var dumpData = File.ReadAllBytes(dumpFilePath);
            var linuxYoyoImagesData = new List<YoyoDumpData<IFwRegionData>>();
            // The container is shared by every region decoded in this loop and by the post
            // processor. It is disposed when the method returns, so nothing outside should keep
            // it.
            using (var container = FiFoFromSpecialRegionContainer.CreateNew())
            {
                // Records begin at byte 8; the first 8 bytes are not read here. The index moves
                // forward only inside the body, by 8 header bytes plus the record length.
                for (var dumpIndex = 8; dumpIndex < dumpData.Length;)
                {
                    int fwRegionType = BitConverter.ToInt32(dumpData, dumpIndex);
                    dumpIndex += sizeof(int); // we just read the fwRegionType

                    int regionLength = ReadLength(dumpData, dumpIndex);
                    dumpIndex += sizeof(int); // we just read the region length

                    byte regionSubType = 0x00;
                    ushort regionSubTypeVer = 0x00;
                    // A raw value that is not a defined enum member is treated as packed. Its low
                    // byte is the type, the next byte is the subtype, and the top two bytes are
                    // the subtype version. For example, on a little-endian machine 0x00020305
                    // gives type 5, subtype 3 and version 2. Defined values keep subtype and
                    // version at 0.
                    if (!Enum.IsDefined(typeof(FwYoyoDbgRegionTypes), fwRegionType))
                    {
                        var first8Bytes = BitConverter.GetBytes(fwRegionType);
                        fwRegionType = first8Bytes[0];
                        regionSubType = first8Bytes[1];
                        regionSubTypeVer = BitConverter.ToUInt16(first8Bytes, 2);
                    }

                    var fwTlvDebugRegionType = (FwYoyoDbgRegionTypes)fwRegionType;
                    // Image-name records produce no entry, but their bytes are still skipped by
                    // the advance below.
                    if (fwTlvDebugRegionType != FwYoyoDbgRegionTypes.FwTlvDebugRegionTypeImageName)
                    {
                        linuxYoyoImagesData.Add(CreateLinuxYoyoImageData(fwTlvDebugRegionType, regionSubType, regionSubTypeVer, regionLength, dumpIndex, dumpData, container));
                    }
                    // The advance uses the declared length whatever the decoder consumed, so a
                    // decoder that reads less or more than the length does not shift the next
                    // record.
                    dumpIndex += regionLength; // we just read the data of the region
                }

                // The list is passed by ref, so what is returned is whatever list the post
                // processor leaves in the variable.
                EvdarenPostParserProcessor.GetEvdarenPostParserProcessor(container).PostProcessEvdarenData(ref linuxYoyoImagesData);

                return linuxYoyoImagesData;
            }
        }

        /// <summary>
        /// Decodes one record body starting at startIndex. Every body begins with a 4-byte version.
        /// Image-info and None records are read as the software-info layout. All other records
        /// carry an id, a range count and a length-prefixed ASCII name, and the rest of the body
        /// goes to GetRegionData. TX and RX FIFO config results are also registered in the
        /// container so the post processor can match them later.
        /// </summary>
        private YoyoDumpData<IFwRegionData> CreateLinuxYoyoImageData(FwYoyoDbgRegionTypes fwRegionType, byte regionSubType, ushort regionSubTypeVer, int length, int startIndex, byte[] dumpData, IFiFoFromSpecialRegionContainer container)
        {
            int version = BitConverter.ToInt32(dumpData, startIndex);
            int dumpDataIndex = sizeof(int);

            if (fwRegionType == FwYoyoDbgRegionTypes.FwTlvDebugRegionTypeImageInfo ||
                fwRegionType == FwYoyoDbgRegionTypes.FwTlvDebugRegionTypeNone)
            {
                return CreateSwInfoImageData(version, length, startIndex + dumpDataIndex, dumpData);
            }

            var regionId = BitConverter.ToInt32(dumpData, startIndex + dumpDataIndex);
            dumpDataIndex += sizeof(int);

            var numberOfRanges = BitConverter.ToInt32(dumpData, startIndex + dumpDataIndex);
            dumpDataIndex += sizeof(int);

            var regionNameLength = BitConverter.ToInt32(dumpData, startIndex + dumpDataIndex);
            dumpDataIndex += sizeof(int);

            // The name field has a fixed declared length and may be padded with NUL characters,
            // which are trimmed from the end only.
            var regionName = Encoding.ASCII.GetString(dumpData, startIndex + dumpDataIndex, regionNameLength).TrimEnd('\0');
            dumpDataIndex += regionNameLength;
            // length counts the whole body, so the payload is what remains after the 16 header
            // bytes plus the name. For example, with length 100 and a 12-byte name, 100 -
            // (4+4+4+4+12) = 72 payload bytes.
            var regionData = dumpData
                .Skip(startIndex + dumpDataIndex)
                .Take(length - dumpDataIndex)
                .ToArray();

            var yoyoRegionHeader = GetRegionHeaderData(version, length, regionId, fwRegionType, regionSubType, regionSubTypeVer, numberOfRanges, regionName);
            var fwRegionData = GetRegionData(yoyoRegionHeader, numberOfRanges, regionData, container);
            var linuxYoyoImagesData = new YoyoDumpData<IFwRegionData>
            {
                RegionHeader = yoyoRegionHeader,
                Data = fwRegionData
            };

            // A null result from GetRegionData matches neither pattern, so it is kept in the list
            // but not registered in the container.
            if (fwRegionData is IFwTxFifoConfigRegion fwTxFifoConfigRegion)
            {
                container.AddFwTxFifoConfigRegionData(yoyoRegionHeader, fwTxFifoConfigRegion);
            }

            if (fwRegionData is IFwRxFifoConfigRegion fwRxFifoConfigRegion)
            {
                container.AddFwRxFifoConfigRegionData(yoyoRegionHeader, fwRxFifoConfigRegion);
            }

            return linuxYoyoImagesData;
        }

        /// <summary>
        /// Packs the decoded header fields into a header object; version and name go in the nested
        /// descriptor.
        /// </summary>
        private YoyoRegionHeader GetRegionHeaderData(int version, int length, int regionId, FwYoyoDbgRegionTypes fwRegionType, byte regionSubType, ushort regionSubTypeVer, int numberOfRanges, string regionName)
        {
            return new YoyoRegionHeader
            {
                RegionType = (int)fwRegionType,
                RegionSubType = regionSubType,
                RegionSubTypeVer = regionSubTypeVer,
                Length = length,
                RegionId = regionId,
                NumberOfRanges = numberOfRanges,
                HeaderDescriptor = new YoyoRegionHeaderDescriptor
                {
                    Version = version,
                    RegionName = regionName
                }
            };
        }

        /// <summary>
        /// Software-info records have no id or name in the data, so fixed values are used: id -1,
        /// one range and the name "dump_info". The type is always stored as image info, even when
        /// the record arrived as None.
        /// </summary>
        private YoyoDumpData<IFwRegionData> CreateSwInfoImageData(int version, int length, int startIndex, byte[] dumpData) => new YoyoDumpData<IFwRegionData>
        {
            RegionHeader = GetRegionHeaderData(version, length, -1, FwYoyoDbgRegionTypes.FwTlvDebugRegionTypeImageInfo, 0, 0, 1, "dump_info"),
            Data = GetFwSwInfo(startIndex, dumpData)
        };

        /// <summary>
        /// Chooses the decoder from the region type. Types not listed here yield null Data rather
        /// than an exception. Only device memory and DRAM IMR regions pass the container, so VM
        /// regions are not registered in it.
        /// </summary>
        private IFwRegionData GetRegionData(YoyoRegionHeader regionHeader, int numberOfRanges, byte[] regionData, IFiFoFromSpecialRegionContainer container)
        {
            var fwRegionType = (FwYoyoDbgRegionTypes)regionHeader.RegionType;
            switch (fwRegionType)
            {
                case FwYoyoDbgRegionTypes.FwTlvDebugRegionTypeDbgiSram:
                case FwYoyoDbgRegionTypes.FwTlvDebugRegionTypeDramBuffer:
                case FwYoyoDbgRegionTypes.FwTlvDebugRegionTypeInternalBuffer:
                    {
                        return GetDebugMonitorData(numberOfRanges, regionData, regionHeader);
                    }
                case FwYoyoDbgRegionTypes.FwTlvDebugRegionTypeDeviceTxFifo:
                    {
                        return GetFifoData<FwTxFiFoRegionData>(numberOfRanges, regionData);
                    }
                case FwYoyoDbgRegionTypes.FwTlvDebugRegionTypeDeviceRxFifo:
                    {
                        return GetFifoData<FwRxFiFoRegionData>(numberOfRanges, regionData);
                    }
                case FwYoyoDbgRegionTypes.FwTlvDebugRegionTypeDeviceMemory:
                case FwYoyoDbgRegionTypes.FwTlvDebugRegionTypeDramImr:
                    {
                        return GetDeviceMemoryData<FwMemoryRegionData>(numberOfRanges, regionData, container);
                    }
                case FwYoyoDbgRegionTypes.FwTlvDebugRegionTypeVm:
                    {
                        return GetDeviceMemoryData<FwVirtualMemoryRegionData>(numberOfRanges, regionData);
                    }
                case FwYoyoDbgRegionTypes.FwTlvDebugRegionTypeDevicePeripheryMac:
                case FwYoyoDbgRegionTypes.FwTlvDebugRegionTypeDevicePeripheryMacRange:
                case FwYoyoDbgRegionTypes.FwTlvDebugRegionTypeDevicePeripherySnpsDphyIp:
                    // Among the periphery types, the region name alone decides whether the ranges
                    // are read as an RX FIFO config or as a plain register map.
                    if (regionHeader.HeaderDescriptor.RegionName == "rxf_config")
                    {
                        return GetFwRxFifoConfigRegion(numberOfRanges, regionData);
                    }
                    return GetDeviceMapData(numberOfRanges, regionData);
                case FwYoyoDbgRegionTypes.FwTlvDebugRegionTypeDevicePeripheryPhy:
                case FwYoyoDbgRegionTypes.FwTlvDebugRegionTypeDevicePeripheryAux:
                case FwYoyoDbgRegionTypes.FwTlvDebugRegionTypeCsr:
                case FwYoyoDbgRegionTypes.FwTlvDebugRegionTypeDevicePeripheryPhyRange:
                    return GetDeviceMapData(numberOfRanges, regionData);
                case FwYoyoDbgRegionTypes.FwTlvDebugRegionTypeLmacErrorTable:
                case FwYoyoDbgRegionTypes.FwTlvDebugRegionTypeUmacErrorTable:
                    return GetErrorTable(fwRegionType, regionData);
                case FwYoyoDbgRegionTypes.FwTlvDebugRegionTypeFwRspOrNotification:
                    return GetFwResponseOrNotificationData(regionData);
                case FwYoyoDbgRegionTypes.FwTlvDebugRegionTypePciIOsfConfig:
                    return GetPciIOsfData(regionData);
                case FwYoyoDbgRegionTypes.FwTlvDebugRegionTypeSpecialDeviceMemory:
                    return GetRegionFromSpecialDeviceMemory(regionData);
                default:
                    return null;
            }
        }

        /// <summary>
        /// Reads a 16-byte header: 2-byte type, 2-byte struct version, then three 4-byte fields for
        /// base address, size and address offset. It then hands the bytes after the header to a
        /// decoder chosen by the special type. The version read here is the one used to pick the
        /// error-table layout.
        /// </summary>
        private IFwRegionData GetRegionFromSpecialDeviceMemory(byte[] regionData)
        {
            var offset = 0;
            var specialDeviceMemoryType = (SpecialDeviceAddrTypes)BitConverter.ToUInt16(regionData, offset);
            offset += sizeof(ushort);

            var version = BitConverter.ToUInt16(regionData, offset);
            offset += sizeof(ushort);

            var baseAddress = BitConverter.ToUInt32(regionData, offset);
            offset += sizeof(uint);

            var sizeInBytes = BitConverter.ToUInt32(regionData, offset);
            offset += sizeof(uint);

            var addrOffset = BitConverter.ToUInt32(regionData, offset);
            offset += sizeof(uint);

            // After this step BaseAddress is always at least SizeInBytes; when the size field is
            // the larger of the two, the two values are exchanged. For example, base 0x10 with
            // size 0x400 ends as base 0x400 and size 0x10.
            if (sizeInBytes > baseAddress)
            {
                var tmp = sizeInBytes;
                sizeInBytes = baseAddress;
                baseAddress = tmp;
            }

            var specialDeviceMemoryData = new SpecialDeviceMemoryData
            {
                SpecialAddrType = (ushort)specialDeviceMemoryType,
                StructVersion = version,
                BaseAddress = baseAddress,
                SizeInBytes = sizeInBytes,
                AddressOffset = addrOffset
            };

            var dataToProcess = regionData.Skip(offset).ToArray();
            switch (specialDeviceMemoryType)
            {
                // LMAC1 and LMAC2 both map to the LMAC layout, which supports only version 4; any
                // other version gives null.
                case SpecialDeviceAddrTypes.FwTlvDebugRegionSpecialDeviceAddrTypeLmac1ErrorTable: return GetErrorTable(FwYoyoDbgRegionTypes.FwTlvDebugRegionTypeLmacErrorTable, specialDeviceMemoryData.BaseAddress, (int)specialDeviceMemoryData.StructVersion, dataToProcess);
                case SpecialDeviceAddrTypes.FwTlvDebugRegionSpecialDeviceAddrTypeLmac2ErrorTable: return GetErrorTable(FwYoyoDbgRegionTypes.FwTlvDebugRegionTypeLmacErrorTable, specialDeviceMemoryData.BaseAddress, (int)specialDeviceMemoryData.StructVersion, dataToProcess);
                case SpecialDeviceAddrTypes.FwTlvDebugRegionSpecialDeviceAddrTypeUmacErrorTable: return GetErrorTable(FwYoyoDbgRegionTypes.FwTlvDebugRegionTypeUmacErrorTable, specialDeviceMemoryData.BaseAddress, (int)specialDeviceMemoryData.StructVersion, dataToProcess);
                case SpecialDeviceAddrTypes.FwTlvDebugRegionSpecialDeviceAddrTypeDebuBuffConfig: return GetBufferFwRegionData(specialDeviceMemoryData, dataToProcess);
                case SpecialDeviceAddrTypes.FwTlvDebugRegionSpecialDeviceAddrTypeLmac1TxfConfig: return GetFwTxFifoConfigRegion(specialDeviceMemoryData, dataToProcess);
                case SpecialDeviceAddrTypes.FwTlvDebugRegionSpecialDeviceAddrTypeLmac2TxfConfig: return GetFwTxFifoConfigRegion(specialDeviceMemoryData, dataToProcess);
                // TCM and RCM tables use their own selector, where version 1 is the only supported
                // layout.
                case SpecialDeviceAddrTypes.FwTlvDebugRegionSpecialDeviceAddrTypeTcm1ErrorTable: return GetSpecialDeviceMemoryErrorTable(specialDeviceMemoryType, specialDeviceMemoryData.BaseAddress, specialDeviceMemoryData.StructVersion, dataToProcess);
                case SpecialDeviceAddrTypes.FwTlvDebugRegionSpecialDeviceAddrTypeTcm2ErrorTable: return GetSpecialDeviceMemoryErrorTable(specialDeviceMemoryType, specialDeviceMemoryData.BaseAddress, specialDeviceMemoryData.StructVersion, dataToProcess);
                case SpecialDeviceAddrTypes.FwTlvDebugRegionSpecialDeviceAddrTypeUmacTxfConfig: return GetFwTxFifoConfigRegion(specialDeviceMemoryData, dataToProcess);
                case SpecialDeviceAddrTypes.FwTlvDebugRegionSpecialDeviceAddrTypeRcm1ErrorTable: return GetSpecialDeviceMemoryErrorTable(specialDeviceMemoryType, specialDeviceMemoryData.BaseAddress, specialDeviceMemoryData.StructVersion, dataToProcess);
                case SpecialDeviceAddrTypes.FwTlvDebugRegionSpecialDeviceAddrTypeRcm2ErrorTable: return GetSpecialDeviceMemoryErrorTable(specialDeviceMemoryType, specialDeviceMemoryData.BaseAddress, specialDeviceMemoryData.StructVersion, dataToProcess);
                // Any other special type is read as a single generic memory range.
                default: return GetDeviceMemoryData<FwMemoryRegionData>(1, regionData);
            }
        }

        /// <summary>
        /// Builds TX FIFO config data from the bytes after the special header, keeping base address
        /// and size from that header. Only the three TXF config types are handled; any other type
        /// returns null.
        /// </summary>
        private IFwTxFifoConfigRegion GetFwTxFifoConfigRegion(SpecialDeviceMemoryData specialDeviceMemoryData, byte[] regionData)
        {
            var type = (SpecialDeviceAddrTypes)specialDeviceMemoryData.SpecialAddrType;
            switch (type)
            {
                case SpecialDeviceAddrTypes.FwTlvDebugRegionSpecialDeviceAddrTypeLmac1TxfConfig:
                case SpecialDeviceAddrTypes.FwTlvDebugRegionSpecialDeviceAddrTypeLmac2TxfConfig:
                case SpecialDeviceAddrTypes.FwTlvDebugRegionSpecialDeviceAddrTypeUmacTxfConfig:
                    {
                        var txConfig = new TxFifoConfigInfoVer1(regionData);
                        return new FwTxFifoConfigRegion
                        {
                            SpecialMemoryType = specialDeviceMemoryData.SpecialAddrType,
                            BaseAddress = specialDeviceMemoryData.BaseAddress,
                            Size = specialDeviceMemoryData.SizeInBytes,
                            TxFifoConfigParams = txConfig.FifoConfigInfo
                        };
                    }
            }
            return null;
        }

        /// <summary>
        /// Each range is a 4-byte length, a 4-byte start address, a further 4-byte field that is
        /// skipped, then length bytes of data. The data is split into 32-bit values, each with its
        /// own address. For example, a range at 0x1000 with 12 data bytes gives entries at 0x1000,
        /// 0x1004 and 0x1008.
        /// </summary>
        private List<MapDataEntry> GetDeviceMapDataEntries(int numberOfRanges, byte[] regionData)
        {
            var deviceMapDataEntries = new List<MapDataEntry>();

            for (int index = 0, dumpDataIndex = 0; index < numberOfRanges; index++)
            {
                // ReadLength rejects a negative count before it reaches Take and the index
                // arithmetic.
                var memorySpaceLength = ReadLength(regionData, dumpDataIndex);
                dumpDataIndex += sizeof(int);

                var address = BitConverter.ToUInt32(regionData, dumpDataIndex);
                dumpDataIndex += sizeof(int);

                dumpDataIndex += sizeof(int);

                // Take stops at the end of the array, so a short final range gives fewer bytes
                // than declared.
                var currentMemorySpaceData = regionData.Skip(dumpDataIndex).Take(memorySpaceLength).ToArray();
                dumpDataIndex += memorySpaceLength;

                for (var currMemSpaceIndex = 0; currMemSpaceIndex < memorySpaceLength; currMemSpaceIndex += sizeof(int))
                {
                    var mapDataEntry = new MapDataEntry
                    {
                        Address = address + (uint)currMemSpaceIndex,
                        Value = BitConverter.ToUInt32(currentMemorySpaceData, currMemSpaceIndex)
                    };
                    deviceMapDataEntries.Add(mapDataEntry);
                }
            }
            return deviceMapDataEntries;
        }

        /// <summary>
        /// Decodes the ranges as a register map first, then builds the RX config from those
        /// entries. Size is the entry count times 4, for example 6 entries give 24.
        /// </summary>
        private IFwRxFifoConfigRegion GetFwRxFifoConfigRegion(int numberOfRanges, byte[] regionData)
        {
            var deviceMapDataEntries = GetDeviceMapDataEntries(numberOfRanges, regionData);
            try
            {
                var rxConfig = new RxFifoConfigInfoVer1(deviceMapDataEntries);
                return new FwRxFifoConfigRegion
                {
                    Size = (uint)deviceMapDataEntries.Count * sizeof(uint),
                    MapData = deviceMapDataEntries,
                    TxFifoConfigParams = rxConfig.FifoConfigInfo
                };
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Skips a 12-byte header of version, maximum size and config size. The rest of the region
        /// becomes the data as a deferred LINQ sequence over regionData, so the array must stay
        /// unchanged while that sequence is in use.
        /// </summary>
        private IPciIOsfRegionData GetPciIOsfData(byte[] regionData)
        {
            var offset = 0;

            /* Version */
            var version = BitConverter.ToInt32(regionData, offset);
            offset += sizeof(int);

            /* PciMaxSizeInBytes */
            var pciMaxSizeInBytes = BitConverter.ToUInt32(regionData, offset);
            offset += sizeof(uint);

            /* PciConfigSize - not relevant for us in the data section */
            offset += sizeof(uint);

            return new PciIOsfRegionData
            {
                PciIOsfConfigData = new PciIOsfData { Data = regionData.Skip(offset) }
            };
        }

        /// <summary>
        /// Wraps the flat address and value list from GetDeviceMapDataEntries with no extra
        /// processing.
        /// </summary>
        private IFwMapRegionData GetDeviceMapData(int numberOfRanges, byte[] regionData)
        {
            var deviceMapDataEntries = GetDeviceMapDataEntries(numberOfRanges, regionData);
            return new FwMapRegionData
            {
                MapData = deviceMapDataEntries
            };
        }

        /// <summary>
        /// Reads from startIndex inside the full dump array, not from a copy. The layout is fifteen
        /// 4-byte fields, then a 4-byte debug-monitor mode and an 8-byte bitmap. After those come a
        /// length-prefixed build tag, a mapping count, and that many type-and-name pairs.
        /// </summary>
        private IYoyoDumpSwInfo GetFwSwInfo(int startIndex, byte[] regionData)
        {
            var regionDataIndex = startIndex;

            var triggerTimePoint = BitConverter.ToInt32(regionData, regionDataIndex);
            regionDataIndex += sizeof(int);

            var triggerReason = BitConverter.ToInt32(regionData, regionDataIndex);
            regionDataIndex += sizeof(int);

            var externalYoyoFile = (ExternalYoyoFileStatus)BitConverter.ToInt32(regionData, regionDataIndex);
            regionDataIndex += sizeof(int);

            var uCodeBuildType = BitConverter.ToInt32(regionData, regionDataIndex);
            regionDataIndex += sizeof(int);

            var uCodeBuildSubType = BitConverter.ToInt32(regionData, regionDataIndex);
            regionDataIndex += sizeof(int);

            var hwStep = BitConverter.ToInt32(regionData, regionDataIndex);
            regionDataIndex += sizeof(int);

            var hwType = BitConverter.ToInt32(regionData, regionDataIndex);
            regionDataIndex += sizeof(int);

            var rfIdFlavor = BitConverter.ToInt32(regionData, regionDataIndex);
            regionDataIndex += sizeof(int);

            var rfIdDash = BitConverter.ToInt32(regionData, regionDataIndex);
            regionDataIndex += sizeof(int);

            var rfIdStep = BitConverter.ToInt32(regionData, regionDataIndex);
            regionDataIndex += sizeof(int);

            var rfIdType = BitConverter.ToInt32(regionData, regionDataIndex);
            regionDataIndex += sizeof(int);

            var lowerMacMajorVersion = BitConverter.ToInt32(regionData, regionDataIndex);
            regionDataIndex += sizeof(int);

            var lowerMacMinorVersion = BitConverter.ToInt32(regionData, regionDataIndex);
            regionDataIndex += sizeof(int);

            var upperMacMajorVersion = BitConverter.ToInt32(regionData, regionDataIndex);
            regionDataIndex += sizeof(int);

            var upperMacMinorVersion = BitConverter.ToInt32(regionData, regionDataIndex);
            regionDataIndex += sizeof(int);

            var debugMonitorMode = (DebugBufferLocation)BitConverter.ToInt32(regionData, regionDataIndex);
            regionDataIndex += sizeof(int);

            var expectedRegionIDsValue = BitConverter.ToInt64(regionData, regionDataIndex);
            regionDataIndex += sizeof(long);

            // Each set bit of the 64-bit value adds its position as an id, in ascending order. For
            // example, 0b1010 gives ids 1 and 3. Bit 63 is included too, because the masked value
            // is cast to unsigned before shifting.
            var expectedRegionIDs = new List<byte>();
            for (var i = 0; i < 64; i++)
            {
                if (((ulong)((1L << i) & expectedRegionIDsValue) >> i) == 1)
                {
                    expectedRegionIDs.Add((byte)i);
                }
            }

            var buildTagLength = ReadLength(regionData, regionDataIndex);
            regionDataIndex += sizeof(int);

            // Unlike the region name, NUL characters are trimmed from both ends here.
            var buildTag = Encoding.ASCII.GetString(regionData.Skip(regionDataIndex).Take(buildTagLength).ToArray()).Trim('\0');
            regionDataIndex += buildTagLength;

            var numberOfImageTypeIdToNamesMappings = BitConverter.ToInt32(regionData, regionDataIndex);
            regionDataIndex += sizeof(int);

            // The two flags and the hardware type share one field. The flags are taken from the
            // raw value before the mask on the next line clears every bit outside HwTypeBitMask. A
            // flag counts as set only when its masked and shifted value equals exactly 1.
            var phyJacket = (hwType & YoyoDefs.PhyJacketBitMask) >> YoyoDefs.PhyJacketBitPosition == 1;
            var phyCdb = (hwType & YoyoDefs.PhyCdbBitMask) >> YoyoDefs.PhyCdbBitPosition == 1;
            hwType &= YoyoDefs.HwTypeBitMask;

            var softwareInfo = new YoyoDumpSwInfo
            {
                FwImageName = $"0x{hwType}-0x{rfIdType}",
                BuildTag = buildTag,
                uCodeBuildType = (byte)uCodeBuildType,
                uCodeBuildSubType = (byte)uCodeBuildSubType,
                HwStep = hwStep,
                HwType = hwType,
                RfIdflavor = rfIdFlavor,
                RfIdDash = rfIdDash,
                RfIdStep = rfIdStep,
                RfIdType = rfIdType,
                LowerMacMajorVersion = lowerMacMajorVersion,
                LowerMacMinorVersion = lowerMacMinorVersion,
                UpperMacMajorVersion = upperMacMajorVersion,
                UpperMacMinorVersion = upperMacMinorVersion,
                TriggerTimePoint = triggerTimePoint,
                TriggerReason = triggerReason,
                ExpectedRegionIDs = expectedRegionIDs.ToArray(),
                ExternalYoyoFile = externalYoyoFile.ToString(),
                DebugMonitorMode = debugMonitorMode,
                PhyCdb = phyCdb,
                PhyJacket = phyJacket
            };

            // The count is not checked for sign, so a negative count adds no mappings. Each pair
            // is a 4-byte image type followed by a length-prefixed ASCII name.
            for (var i = 0; i < numberOfImageTypeIdToNamesMappings; i++)
            {
                var fwTlvDebugImageType = (FwTlvDebugImageType)BitConverter.ToInt32(regionData, regionDataIndex);
                regionDataIndex += sizeof(int);

                var imageNameLength = ReadLength(regionData, regionDataIndex);
                regionDataIndex += sizeof(int);

                var imageName = Encoding.ASCII.GetString(regionData.Skip(regionDataIndex).Take(imageNameLength).ToArray()).Trim('\0');
                regionDataIndex += imageNameLength;

                softwareInfo.ImageTypesToImageNamesMap.Add(Tuple.Create(fwTlvDebugImageType, imageName));
            }

            return softwareInfo;
        }

        /// <summary>
        /// The header is 12 bytes: a 4-byte payload length, command id, group id and 6 reserved
        /// bytes. The payload is a deferred Skip and Take over regionData, limited to the declared
        /// length.
        /// </summary>
        private IFwNotificationRegionData GetFwResponseOrNotificationData(byte[] regionData)
        {
            var offset = 0;

            /* Notification length */
            var notificationLength = BitConverter.ToInt32(regionData, offset);
            offset += sizeof(int);

            /* command id */
            var commandId = regionData[offset];
            offset += sizeof(byte);

            /* group id */
            var groupId = regionData[offset];
            offset += sizeof(byte);

            /* reserved */
            offset += sizeof(byte) * 6;

            return new FwNotificationRegionData()
            {
                GroupId = groupId,
                CmdId = commandId,
                NotificationData = regionData.Skip(offset).Take(notificationLength)
            };
        }

        /// <summary>
        /// Reads a 16-byte header of version, table size, base address and a reserved word. It
        /// passes at most errorTableSize of the bytes that follow to the version-based selector
        /// below.
        /// </summary>
        private IFwRegionData GetErrorTable(FwYoyoDbgRegionTypes fwRegionType, byte[] regionData)
        {
            var offset = 0;

            /* error table version */
            var errorTableVersion = BitConverter.ToInt32(regionData, offset);
            offset += sizeof(int);

            /* error table size */
            var errorTableSize = BitConverter.ToInt32(regionData, offset);
            offset += sizeof(int);

            /* base address*/
            var baseAddress = BitConverter.ToUInt32(regionData, offset);
            offset += sizeof(int);

            /* reserved */
            offset += sizeof(int);

            var errorTableData = regionData.Skip(offset).Take(errorTableSize).ToArray();
            return GetErrorTable(fwRegionType, baseAddress, errorTableVersion, errorTableData);
        }

        /// <summary>
        /// Only the version matching each table type is decoded: LMAC version 4 or UMAC version 2.
        /// Every other pair, including a known type with another version, returns null. A new
        /// provider is created on each call.
        /// </summary>
        private IFwRegionData GetErrorTable(FwYoyoDbgRegionTypes fwRegionType, uint baseAddress, int version, byte[] regionData)
        {
            IFwRegionData fwRegionData = null;
            IFwErrorTableProvider fwErrorTableProvider = FwErrorTableProvider.CreateNew();

            switch (fwRegionType)
            {
                case FwYoyoDbgRegionTypes.FwTlvDebugRegionTypeLmacErrorTable:
                    {
                        switch (version)
                        {
                            case 4:
                                fwRegionData = fwErrorTableProvider.GetErrorTable<LmacErrorTableVersion4>(baseAddress, regionData);
                                break;
                        }
                    }
                    break;

                case FwYoyoDbgRegionTypes.FwTlvDebugRegionTypeUmacErrorTable:
                    {
                        switch (version)
                        {
                            case 2:
                                fwRegionData = fwErrorTableProvider.GetErrorTable<UmacErrorTableVersion2>(baseAddress, regionData);
                                break;
                        }
                    }
                    break;
            }

            return fwRegionData;
        }

        /// <summary>
        /// Same pattern for TCM and RCM tables; both support only version 1 and return null for
        /// anything else.
        /// </summary>
        private IFwRegionData GetSpecialDeviceMemoryErrorTable(SpecialDeviceAddrTypes specialDeviceMemoryType, uint baseAddress, int version, byte[] regionData)
        {
            IFwRegionData fwRegionData = null;
            IFwErrorTableProvider fwErrorTableProvider = FwErrorTableProvider.CreateNew();

            switch (specialDeviceMemoryType)
            {
                case SpecialDeviceAddrTypes.FwTlvDebugRegionSpecialDeviceAddrTypeTcm1ErrorTable:
                case SpecialDeviceAddrTypes.FwTlvDebugRegionSpecialDeviceAddrTypeTcm2ErrorTable:
                    {
                        switch (version)
                        {
                            case 1:
                                fwRegionData = fwErrorTableProvider.GetErrorTable<TcmErrorTableVersion1>(baseAddress, regionData);
                                break;
                        }
                    }
                    break;

                case SpecialDeviceAddrTypes.FwTlvDebugRegionSpecialDeviceAddrTypeRcm1ErrorTable:
                case SpecialDeviceAddrTypes.FwTlvDebugRegionSpecialDeviceAddrTypeRcm2ErrorTable:
                    {
                        switch (version)
                        {
                            case 1:
                                fwRegionData = fwErrorTableProvider.GetErrorTable<RcmErrorTableVersion1>(baseAddress, regionData);
                                break;
                        }
                    }
                    break;
            }

            return fwRegionData;
        }

        /// <summary>
        /// Uses the same range layout as GetDeviceMapDataEntries. Here each range keeps its start
        /// address with a list of 32-bit words, instead of one entry per word. TFwMemoryDataType
        /// needs a public parameterless constructor for Activator. The list is attached before the
        /// loop, so the instance sees every range added.
        /// </summary>
        private IFwMemoryRegionData GetDeviceMemoryData<TFwMemoryDataType>(int numberOfRanges, byte[] regionData, IFiFoFromSpecialRegionContainer container = null)
            where TFwMemoryDataType : FwMemoryRegionData
        {
            var memData = new List<MemoryDataEntry>();

            var memoryInstance = Activator.CreateInstance<TFwMemoryDataType>();
            memoryInstance.MemoryData = memData;
            for (int index = 0, dumpDataIndex = 0; index < numberOfRanges; index++)
            {
                var memorySpaceLength = ReadLength(regionData, dumpDataIndex);
                dumpDataIndex += sizeof(int);

                var address = BitConverter.ToUInt32(regionData, dumpDataIndex);
                dumpDataIndex += sizeof(int);

                dumpDataIndex += sizeof(int);

                var currentMemorySpaceData = regionData.Skip(dumpDataIndex).Take(memorySpaceLength).ToArray();
                dumpDataIndex += memorySpaceLength;

                var data = new List<uint>();
                var memoryDataEntry = new MemoryDataEntry
                {
                    Address = address,
                    Data = data
                };
                // This loop is bounded by the bytes actually taken, so a short final range gives
                // fewer words than its declared length.
                for (var currMemSpaceIndex = 0; currMemSpaceIndex < currentMemorySpaceData.Length; currMemSpaceIndex += sizeof(uint))
                {
                    data.Add(BitConverter.ToUInt32(currentMemorySpaceData, currMemSpaceIndex));
                }
                memData.Add(memoryDataEntry);
            }

            // Registered only when a container is passed, which happens for device memory and DRAM
            // IMR regions.
            container?.AddFifoMemoryData(memoryInstance);

            return memoryInstance;
        }

        /// <summary>
        /// Each range is a 4-byte entry length, a 4-byte FIFO index and a 4-byte register count.
        /// These are followed by that many 8-byte register pairs and then the FIFO bytes. The three
        /// 12 header bytes are not part of the entry length.
        /// </summary>
        private IFwFifoRegionData GetFifoData<TFiFoType>(int numberOfRanges, byte[] regionData)
            where TFiFoType : FwFiFoRegionData
        {
            var fiFoInstance = Activator.CreateInstance(typeof(TFiFoType)) as FwFiFoRegionData;
            var fiFoDataEntries = new List<FiFoDataEntry>();
            fiFoInstance.FiFoDataEntries = fiFoDataEntries;

            for (int index = 0, dumpDataIndex = 0; index < numberOfRanges; index++)
            {
                var fifoEntryLength = ReadLength(regionData, dumpDataIndex);
                dumpDataIndex += sizeof(int);

                var fifoIndex = BitConverter.ToUInt32(regionData, dumpDataIndex);
                dumpDataIndex += sizeof(uint);

                var registers = new List<FifoRegisterDataEntry>();
                var fifoDataEntry = new FiFoDataEntry
                {
                    FifoIndex = fifoIndex,
                    Registers = registers
                };
                fiFoDataEntries.Add(fifoDataEntry);

                var numberOfRegisterEntries = ReadLength(regionData, dumpDataIndex);
                dumpDataIndex += sizeof(int);

                // The registers must fit in the entry. For example, with an entry length of 20, 20
                // / 8 = 2, so 3 registers throw. With 2 registers, 16 bytes are registers and 4
                // are FIFO data.
                if (numberOfRegisterEntries > fifoEntryLength / 8)
                {
                    throw new InvalidDataException("Fifo register entries exceed the fifo entry length");
                }

                var registersInfoLength = numberOfRegisterEntries * 8; // Address (4 bytes) and value (4 bytes)
                var fifoSize = fifoEntryLength - registersInfoLength;
                var fifoRegisters = regionData.Skip(dumpDataIndex).Take(registersInfoLength).ToArray();
                dumpDataIndex += registersInfoLength;

                // FifoData stays a deferred sequence over regionData rather than a copied array.
                var fifoData = regionData.Skip(dumpDataIndex).Take(fifoSize);
                dumpDataIndex += fifoSize;

                fifoDataEntry.FifoData = fifoData;

                for (int regIndex = 0, fifoRegisterIndex = 0; regIndex < numberOfRegisterEntries; regIndex++)
                {
                    var address = BitConverter.ToUInt32(fifoRegisters, fifoRegisterIndex);
                    fifoRegisterIndex += sizeof(uint);

                    var value = BitConverter.ToUInt32(fifoRegisters, fifoRegisterIndex);
                    fifoRegisterIndex += sizeof(uint);

                    var fifoRegisterData = new FifoRegisterDataEntry
                    {
                        Address = address,
                        Value = value
                    };
                    registers.Add(fifoRegisterData);
                }
            }
            return fiFoInstance;
        }

        /// <summary>
        /// Reads a 12-byte header of status, actual size and chunk count, then the ranges. Each
        /// range has a 4-byte length, two 4-byte fields and the data. All range data is
        /// concatenated in order into one byte list.
        /// </summary>
        private IDbgmFwRegionData GetDebugMonitorData(int numberOfRanges, byte[] regionData, YoyoRegionHeader regionHeader)
        {
            var offset = 0;
            var regionSize = 0;
            var regionType = (FwYoyoDbgRegionTypes)regionHeader.RegionType;
            // Derives the allocation id from the region type: DbgiSram uses the invalid id,
            // internal buffers use Dbgc4, and DRAM buffers take it from the header subtype.
            AllocationIds GetAllocationId()
            {
                if (regionType == FwYoyoDbgRegionTypes.FwTlvDebugRegionTypeDbgiSram)
                {
                    return AllocationIds.FwTlvDebugAllocationIdInvalid;
                }
                if (regionType == FwYoyoDbgRegionTypes.FwTlvDebugRegionTypeInternalBuffer)
                {
                    return AllocationIds.FwTlvDebugAllocationIdDbgc4;
                }
                return (AllocationIds)regionHeader.RegionSubType;
            }
            var isDram = regionType == FwYoyoDbgRegionTypes.FwTlvDebugRegionTypeDramBuffer;

            var status = BitConverter.ToInt32(regionData, offset);
            offset += sizeof(int);

            var regionActualSize = BitConverter.ToInt32(regionData, offset);
            offset += sizeof(int);

            var numberOfChunks = BitConverter.ToInt32(regionData, offset);
            offset += sizeof(int);

            var fwDbgDataList = new List<byte>();
            var regionChunkSize = 0;
            for (var index = 0; index < numberOfRanges; index++)
            {
                var length = ReadLength(regionData, offset);
                offset += sizeof(int);

                // For non-DRAM regions the chunk size comes from the first field after each
                // length, so the last range's value wins. DRAM regions keep 0.
                if (!isDram)
                {
                    regionChunkSize = BitConverter.ToInt32(regionData, offset);
                }

                offset += sizeof(int) * 2;

                // For a DRAM region with one range, the size is the chunk count times 4. Otherwise
                // only the lengths of the first numberOfChunks ranges are summed. For example,
                // ranges of 100, 200 and 300 bytes with 2 chunks and status 0 give 300.
                if (isDram && numberOfRanges == 1)
                {
                    regionSize = numberOfChunks * 4;
                }
                else if (index < numberOfChunks)
                {
                    regionSize += length;
                }

                var regionDumpData = regionData.Skip(offset).Take(length).ToArray();
                fwDbgDataList = fwDbgDataList.Concat(regionDumpData).ToList();
                offset += length;
            }
            // Status is added after the loop, so a nonzero status changes the reported size even
            // when there are no ranges.
            regionSize += status;

            var dbgmDataSource = GetAllocationId();

            var debugBufferFwRegionData = new DbgmFwRegionData
            {
                HeaderData = new DbgmHeaderData(regionSize, regionChunkSize, regionActualSize, fwDbgDataList.Count, numberOfChunks, status, 1)
                {
                    AllocationId = (int)dbgmDataSource
                },
                DbgmDataBytes = fwDbgDataList,
            };

            return debugBufferFwRegionData;
        }

        /// <summary>
        /// The provider receives the special header fields and only the bytes after that header.
        /// </summary>
        private static IDebugBufferFwRegionData GetBufferFwRegionData(SpecialDeviceMemoryData specialDeviceMemoryData, byte[] regionData) => DebugBufferFwRegionDataProvider.CreateNew().GetDebugBufferFwRegionData(specialDeviceMemoryData, regionData);

        /// <summary>
        /// All length and count fields read through here fail fast on negative values. The error
        /// names the value and the byte offset, which makes corrupt dumps easier to locate.
        /// </summary>
        private static int ReadLength(byte[] data, int index)
        {
            var length = BitConverter.ToInt32(data, index);
            if (length < 0)
            {
                throw new InvalidDataException($"Invalid length {length} at offset {index}");
            }
            return length;
        }
    }
}

/*
 * Turns each kind of dump region object into a flat byte record, and a region header into short
 * key=value text. Most serializers follow one sequence: set header fields that the tail reads,
 * such as NumberOfRanges, and build the tail with ToTlvArrayEnd as a growable list. They then
 * append the region body, store the tail-plus-body byte count in the header's Length, and prepend
 * ToTlvArrayStart, which writes type, subtype, subtype version and that Length. Both helpers read
 * the header when called, and the public methods change the header they are given. Every number
 * goes through BitConverter, so it is written at its type's width in the machine's byte order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Types.Extensions;

using Evdaren.Data.Defs;
using Evdaren.Data.Dbg;
using Evdaren.Data.DbgBuffer;
using Evdaren.Data.ErrorTable;
using Evdaren.Data.ErrorTable.Versions;
using Evdaren.Data.Fifo;
using Evdaren.Data.Formatter.File.Dump.Data;
using Evdaren.Data.Memory;
using Evdaren.Data.Memory.Special.Defs;
using Evdaren.Data.Notification;
using Evdaren.Data.Software;
using Evdaren.Data.Map;
using Evdaren.Data.Pci;

namespace Evdaren.Data.Region.Extensions
{
    public static class RegionExtensions
    {
        /// <summary>
        /// Produces two newline-terminated lines, RegionID=&lt;id&gt; and RegionType=&lt;type&gt;,
        /// using each value's default ToString; no other header field is included.
        /// </summary>
        public static string ToStringYoyoFormat(this YoyoRegionHeader header)
        {
            var regionGenericData = new StringBuilder();
            regionGenericData.AppendLine($"RegionID={header.RegionId}");
            regionGenericData.AppendLine($"RegionType={header.RegionType}");
            return regionGenericData.ToString();
        }

        public static IEnumerable<byte> ToTlvArray(this YoyoDumpData<IEnumerable<MemoryDataEntry>> memoryYoyoDumpData)
        {
            // Returns an empty sequence when the wrapper, its header or its Data is null. Any()
            // yields a bool, so the comparison with null is only true when Data itself is null,
            // and an empty Data list still yields a region with zero ranges and only header bytes.
            if (memoryYoyoDumpData == null || memoryYoyoDumpData.RegionHeader == null || memoryYoyoDumpData.Data?.Any() == null)
            {
                return Enumerable.Empty<byte>();
            }

            // Must run before ToTlvArrayEnd, which writes NumberOfRanges into the tail; the header
            // object passed in is changed.
            memoryYoyoDumpData.RegionHeader.NumberOfRanges = memoryYoyoDumpData.Data.Count();

            var regionData = memoryYoyoDumpData.RegionHeader.ToTlvArrayEnd();

            // Region type 13 writes a running offset in place of each entry's Address, so ranges
            // are laid out back to back from zero: entries of 3 and 2 elements give (length 12,
            // offset 0) then (length 8, offset 12).
            if (memoryYoyoDumpData.RegionHeader.RegionType == 13)
            {
                var baseOffset = 0;

                foreach (var memoryDataEntry in memoryYoyoDumpData.Data)
                {
                    // The length counts four bytes per element of the entry's Data.
                    var length = memoryDataEntry.Data.Count() * 4;

                    regionData.AddRange(BitConverter.GetBytes(length));
                    regionData.AddRange(BitConverter.GetBytes(baseOffset));
                    // A zero 4-byte field follows the offset in every range record.
                    regionData.AddRange(BitConverter.GetBytes(0));
                    foreach (var data in memoryDataEntry.Data)
                    {
                        regionData.AddRange(BitConverter.GetBytes(data));
                    }

                    baseOffset += length;
                }
            }
            else
            {
                // Other region types keep each entry's own Address; each range is length, address,
                // zero field, then the elements.
                foreach (var memoryDataEntry in memoryYoyoDumpData.Data)
                {
                    regionData.AddRange(BitConverter.GetBytes(memoryDataEntry.Data.Count() * 4));
                    regionData.AddRange(BitConverter.GetBytes(memoryDataEntry.Address));
                    regionData.AddRange(BitConverter.GetBytes(0));
                    foreach (var data in memoryDataEntry.Data)
                    {
                        regionData.AddRange(BitConverter.GetBytes(data));
                    }
                }
            }
            // Length covers the tail and body only, not the start bytes, and must be set before
            // ToTlvArrayStart reads it.
            memoryYoyoDumpData.RegionHeader.Length = regionData.Count;

            var tlv = new List<byte>();
            tlv.AddRange(memoryYoyoDumpData.RegionHeader.ToTlvArrayStart());
            tlv.AddRange(regionData);

            return tlv;
        }

        /// <summary>
        /// Skips both header helpers: it writes RegionType, then the byte count of the body, then
        /// the body, which opens with the descriptor version. NumberOfRanges, RegionId, the name
        /// and Length are never written, and a null Data throws.
        /// </summary>
        public static IEnumerable<byte> ToTlvArray(this YoyoDumpData<IYoyoDumpSwInfo> swInfoDumpData)
        {
            if (swInfoDumpData == null || swInfoDumpData.RegionHeader == null)
            {
                return Enumerable.Empty<byte>();
            }

            var tlv = new List<byte>();

            tlv.AddRange(BitConverter.GetBytes(swInfoDumpData.RegionHeader.RegionType));

            var data = new List<byte>();

            data.AddRange(BitConverter.GetBytes(swInfoDumpData.RegionHeader.HeaderDescriptor.Version));
            data.AddRange(BitConverter.GetBytes(swInfoDumpData.Data.TriggerTimePoint));
            data.AddRange(BitConverter.GetBytes(swInfoDumpData.Data.TriggerReason));
            // The ExternalYoyoFile string is parsed into ExternalYoyoFileStatus and written as an
            // int; Enum.Parse throws when the string is null or matches no name or number of that
            // enum.
            data.AddRange(BitConverter.GetBytes((int)(ExternalYoyoFileStatus)Enum.Parse(typeof(ExternalYoyoFileStatus), swInfoDumpData.Data.ExternalYoyoFile)));

            // Store the HW Type, PhyJacket & PhyCdb in one unit32 field
            int hwTypeAndPhysicalInfo = swInfoDumpData.Data.HwType;
            // The flags are merged into HwType here, but the combined value is written only after
            // the two build types and HwStep, so stream order differs from computation order.
            if (swInfoDumpData.Data.PhyJacket)
            {
                hwTypeAndPhysicalInfo |= YoyoDefs.PhyJacketBitMask;
            }
            if (swInfoDumpData.Data.PhyCdb)
            {
                hwTypeAndPhysicalInfo |= YoyoDefs.PhyCdbBitMask;
            }

            // Both build type values are cast to int, so each takes four bytes.
            data.AddRange(BitConverter.GetBytes((int)swInfoDumpData.Data.uCodeBuildType));
            data.AddRange(BitConverter.GetBytes((int)swInfoDumpData.Data.uCodeBuildSubType));
            data.AddRange(BitConverter.GetBytes(swInfoDumpData.Data.HwStep));
            data.AddRange(BitConverter.GetBytes(hwTypeAndPhysicalInfo));
            data.AddRange(BitConverter.GetBytes(swInfoDumpData.Data.RfIdflavor));
            data.AddRange(BitConverter.GetBytes(swInfoDumpData.Data.RfIdDash));
            data.AddRange(BitConverter.GetBytes(swInfoDumpData.Data.RfIdStep));
            data.AddRange(BitConverter.GetBytes(swInfoDumpData.Data.RfIdType));
            data.AddRange(BitConverter.GetBytes(swInfoDumpData.Data.LowerMacMajorVersion));
            data.AddRange(BitConverter.GetBytes(swInfoDumpData.Data.LowerMacMinorVersion));
            data.AddRange(BitConverter.GetBytes(swInfoDumpData.Data.UpperMacMajorVersion));
            data.AddRange(BitConverter.GetBytes(swInfoDumpData.Data.UpperMacMinorVersion));
            data.AddRange(BitConverter.GetBytes((int)swInfoDumpData.Data.DebugMonitorMode));

            // Each expected region id sets one bit of a 64-bit mask: ids 1 and 3 give binary 1010,
            // value 10. C# masks a long shift count to its low six bits, so an id of 64 or more
            // sets the same bit as that id minus 64.
            long expectedRegionIds = 0;
            foreach (byte id in swInfoDumpData.Data.ExpectedRegionIDs)
            {
                expectedRegionIds |= 1L << id;
            }
            data.AddRange(BitConverter.GetBytes(expectedRegionIds));

            // The build tag is written as a length prefix plus its ASCII bytes, with no
            // terminator, unlike the region name in ToTlvArrayEnd; Encoding.ASCII turns characters
            // outside ASCII into '?'.
            var ascBuildTag = Encoding.ASCII.GetBytes(swInfoDumpData.Data.BuildTag);
            data.AddRange(BitConverter.GetBytes(ascBuildTag.Length));
            data.AddRange(ascBuildTag);

            // Pairs whose image type is zero are dropped, and the count written is that of the
            // filtered pairs, so it matches the records that follow. Each record is the type as
            // int, the name length, then the ASCII name bytes.
            var nonEmptyImageTypesToImageNamesMap = swInfoDumpData.Data.ImageTypesToImageNamesMap.Where(t => (uint)t.Item1 != 0);
            var totalNumberOfImageTypesAndImageNames = nonEmptyImageTypesToImageNamesMap.Count();
            data.AddRange(BitConverter.GetBytes(totalNumberOfImageTypesAndImageNames));
            foreach (var imageTypesToImageName in nonEmptyImageTypesToImageNamesMap)
            {
                data.AddRange(BitConverter.GetBytes((int)imageTypesToImageName.Item1));
                var imageName = Encoding.ASCII.GetBytes(imageTypesToImageName.Item2);
                data.AddRange(BitConverter.GetBytes(imageName.Length));
                data.AddRange(imageName);
            }

            // This length prefix counts only the body, not the RegionType bytes written before it.
            tlv.AddRange(BitConverter.GetBytes(data.Count));
            tlv.AddRange(data);

            return tlv;
        }

        /// <summary>
        /// Only a null wrapper is rejected; a null header or Data throws. Each map entry becomes
        /// one range: a length field of 4, its address, a zero field and its value.
        /// </summary>
        public static IEnumerable<byte> ToTlvArray(this YoyoDumpData<IFwMapRegionData> mapYoyoDumpData)
        {
            if (mapYoyoDumpData == null)
            {
                return Enumerable.Empty<byte>();
            }

            mapYoyoDumpData.RegionHeader.NumberOfRanges = mapYoyoDumpData.Data.MapData.Count();

            var regionData = mapYoyoDumpData.RegionHeader.ToTlvArrayEnd();
            foreach (var mapDataEntry in mapYoyoDumpData.Data.MapData)
            {
                // Flatten all addresses to 4 byte i.e. BYTES = 4
                regionData.AddRange(BitConverter.GetBytes(4));
                regionData.AddRange(BitConverter.GetBytes(mapDataEntry.Address));
                regionData.AddRange(BitConverter.GetBytes(0));
                regionData.AddRange(BitConverter.GetBytes(mapDataEntry.Value));
            }

            mapYoyoDumpData.RegionHeader.Length = regionData.Count;

            var tlv = new List<byte>();
            tlv.AddRange(mapYoyoDumpData.RegionHeader.ToTlvArrayStart());
            tlv.AddRange(regionData);

            return tlv;
        }

        /// <summary>
        /// NumberOfRanges is not set here, so the tail carries whatever the header already holds.
        /// The null test on NotificationData is only true when it is null itself, and a null Data
        /// throws.
        /// </summary>
        public static IEnumerable<byte> ToTlvArray(this YoyoDumpData<IFwNotificationRegionData> fwNotificationData)
        {
            if (fwNotificationData == null || fwNotificationData.RegionHeader == null || fwNotificationData.Data.NotificationData?.Any() == null)
            {
                return Enumerable.Empty<byte>();
            }

            var regionData = fwNotificationData.RegionHeader.ToTlvArrayEnd();

            // The fixed prefix before the payload is 12 bytes: byte count as int (4), then CmdId
            // and GroupId as one byte each (the casts drop any higher bits), then 4 and 2 zero
            // bytes.
            regionData.AddRange(BitConverter.GetBytes(fwNotificationData.Data.NotificationData.Count()));
            regionData.Add((byte)fwNotificationData.Data.CmdId);
            regionData.Add((byte)fwNotificationData.Data.GroupId);
            regionData.AddRange(BitConverter.GetBytes(0)); // Reserverd bytes
            regionData.AddRange(BitConverter.GetBytes((short)0)); //  Reserved bytes
            regionData.AddRange(fwNotificationData.Data.NotificationData);

            fwNotificationData.RegionHeader.Length = regionData.Count;

            var tlv = new List<byte>();
            tlv.AddRange(fwNotificationData.RegionHeader.ToTlvArrayStart());
            tlv.AddRange(regionData);

            return tlv;
        }

        public static IEnumerable<byte> ToTlvArray(this YoyoDumpData<IDbgmFwRegionData> dbgmData)
        {
            if (dbgmData == null || dbgmData.RegionHeader == null || dbgmData.Data.DbgmDataBytes?.Any() == null)
            {
                return Enumerable.Empty<byte>();
            }

            // This region always declares exactly one range, whatever the header held before.
            dbgmData.RegionHeader.NumberOfRanges = 1;
            var regionData = dbgmData.RegionHeader.ToTlvArrayEnd();

            regionData.AddRange(BitConverter.GetBytes(dbgmData.Data.HeaderData.CurrentFragmentOffset));
            regionData.AddRange(BitConverter.GetBytes(dbgmData.Data.HeaderData.DbgWrapsCount));
            regionData.AddRange(BitConverter.GetBytes(dbgmData.Data.HeaderData.CurrentFragment));
            regionData.AddRange(BitConverter.GetBytes(dbgmData.Data.HeaderData.RangeSize));

            // Region type 2 writes DbgBasePointer followed by four zero bytes; any other type
            // writes an eight-byte zero in that slot instead.
            if (dbgmData.RegionHeader.RegionType == 2)
            {
                regionData.AddRange(BitConverter.GetBytes(dbgmData.Data.HeaderData.DbgBasePointer));

                regionData.AddRange(BitConverter.GetBytes(0)); // Padding
            }
            else
            {
                regionData.AddRange(BitConverter.GetBytes((ulong)0)); // Base Monitor Memory  
            }

            // The raw monitor bytes follow the fields directly, with no byte count of their own.
            regionData.AddRange(dbgmData.Data.DbgmDataBytes);

            dbgmData.RegionHeader.Length = regionData.Count;

            var tlv = new List<byte>();
            tlv.AddRange(dbgmData.RegionHeader.ToTlvArrayStart());
            tlv.AddRange(regionData);

            return tlv;
        }

        public static IEnumerable<byte> ToTlvArray(this YoyoDumpData<IFwErrorTableRegionData> errorTableData)
        {
            if (errorTableData == null || errorTableData.RegionHeader == null || errorTableData.Data?.ErrorTable == null)
            {
                return Enumerable.Empty<byte>();
            }

            int errorTableVersion;
            // The format version comes from the region type plus the exact runtime type of
            // ErrorTable; GetType equality means a derived type does not match. For example, an
            // LMAC region holding LmacErrorTableVersion4 gives version 4. Any other combination,
            // including an unlisted region type, returns an empty sequence before the header is
            // touched.
            switch ((FwYoyoDbgRegionTypes)errorTableData.RegionHeader.RegionType)
            {
                case FwYoyoDbgRegionTypes.FwTlvDebugRegionTypeLmacErrorTable:
                    if (errorTableData.Data.ErrorTable.GetType() == typeof(LmacErrorTableVersion4))
                    {
                        errorTableVersion = 4;
                    }
                    else
                    {
                        return Enumerable.Empty<byte>();
                    }
                    break;
                case FwYoyoDbgRegionTypes.FwTlvDebugRegionTypeUmacErrorTable:
                    if (errorTableData.Data.ErrorTable.GetType() == typeof(UmacErrorTableVersion2))
                    {
                        errorTableVersion = 2;
                    }
                    else
                    {
                        return Enumerable.Empty<byte>();
                    }
                    break;
                case FwYoyoDbgRegionTypes.FwTlvDebugRegionTypeSpecialDeviceMemory:
                    if (errorTableData.Data.ErrorTable.GetType() == typeof(TcmErrorTableVersion1))
                    {
                        errorTableVersion = 1;
                    }
                    else if (errorTableData.Data.ErrorTable.GetType() == typeof(RcmErrorTableVersion1))
                    {
                        errorTableVersion = 1;
                    }
                    else
                    {
                        return Enumerable.Empty<byte>();
                    }
                    break;
                default:
                    return Enumerable.Empty<byte>();
            }


            var regionData = errorTableData.RegionHeader.ToTlvArrayEnd();

            regionData.AddRange(BitConverter.GetBytes(errorTableVersion));

            // The bytes come from MemoryData, while ErrorTable only drove the version choice. The
            // sequence is lazy and is enumerated once for the count and again when appended.
            var errorTable = errorTableData.Data.MemoryData.Data.SelectMany(BitConverter.GetBytes);

            // After the version, the layout is byte count, address, a zero 4-byte field, then the
            // bytes.
            regionData.AddRange(BitConverter.GetBytes(errorTable.Count()));
            regionData.AddRange(BitConverter.GetBytes(errorTableData.Data.MemoryData.Address));
            regionData.AddRange(BitConverter.GetBytes(0)); // Reserved bytes

            regionData.AddRange(errorTable);

            errorTableData.RegionHeader.Length = regionData.Count;

            var tlv = new List<byte>();
            tlv.AddRange(errorTableData.RegionHeader.ToTlvArrayStart());
            tlv.AddRange(regionData);

            return tlv;
        }

        /// <summary>
        /// Writes an error table as a special-device-memory region and accepts only region type 17.
        /// The address type and version come from ErrorTable's exact runtime type, while the bytes
        /// again come from MemoryData.
        /// </summary>
        public static IEnumerable<byte> ToSpecialDeviceMemoryTlvArray(this YoyoDumpData<IFwErrorTableRegionData> errorTableData)
        {
            if (errorTableData == null || errorTableData.RegionHeader == null || errorTableData.Data?.ErrorTable == null)
            {
                return Enumerable.Empty<byte>();
            }

            if (errorTableData.RegionHeader.RegionType != 17)
            {
                return Enumerable.Empty<byte>();
            }

            SpecialDeviceAddrTypes specialDeviceAddrType;
            ushort version;
            if (errorTableData.Data.ErrorTable.GetType() == typeof(LmacErrorTableVersion4))
            {
                specialDeviceAddrType = SpecialDeviceAddrTypes.FwTlvDebugRegionSpecialDeviceAddrTypeLmac1ErrorTable;
                version = 4;
            }
            else if (errorTableData.Data.ErrorTable.GetType() == typeof(UmacErrorTableVersion2))
            {
                specialDeviceAddrType = SpecialDeviceAddrTypes.FwTlvDebugRegionSpecialDeviceAddrTypeUmacErrorTable;
                version = 2;
            }
            else if (errorTableData.Data.ErrorTable.GetType() == typeof(TcmErrorTableVersion1))
            {
                specialDeviceAddrType = SpecialDeviceAddrTypes.FwTlvDebugRegionSpecialDeviceAddrTypeTcm1ErrorTable;
                version = 1;
            }
            else if (errorTableData.Data.ErrorTable.GetType() == typeof(RcmErrorTableVersion1))
            {
                specialDeviceAddrType = SpecialDeviceAddrTypes.FwTlvDebugRegionSpecialDeviceAddrTypeRcm1ErrorTable;
                version = 1;
            }
            else
            {
                return Enumerable.Empty<byte>();
            }

            var regionData = errorTableData.RegionHeader.ToTlvArrayEnd();

            // Address type and version are two-byte fields here, unlike the four-byte version
            // written by ToTlvArray for error tables.
            regionData.AddRange(BitConverter.GetBytes((ushort)specialDeviceAddrType));
            regionData.AddRange(BitConverter.GetBytes(version));

            var errorTable = errorTableData.Data.MemoryData.Data.SelectMany(BitConverter.GetBytes);

            // The address comes before the byte count here, the reverse of the ToTlvArray
            // error-table layout, so a reader must use the order that matches the region type.
            regionData.AddRange(BitConverter.GetBytes(errorTableData.Data.MemoryData.Address));
            regionData.AddRange(BitConverter.GetBytes(errorTable.Count()));
            regionData.AddRange(BitConverter.GetBytes(0));

            regionData.AddRange(errorTable);

            errorTableData.RegionHeader.Length = regionData.Count;

            var tlv = new List<byte>();
            tlv.AddRange(errorTableData.RegionHeader.ToTlvArrayStart());
            tlv.AddRange(regionData);

            return tlv;
        }

        /// <summary>
        /// Accepts only region type 17. The version is fixed at 1, and a null Data throws.
        /// </summary>
        public static IEnumerable<byte> ToSpecialDeviceMemoryTlvArray(this YoyoDumpData<IFwTxFifoConfigRegion> txFifoConfigRegionData)
        {
            if (txFifoConfigRegionData == null || txFifoConfigRegionData.RegionHeader == null)
            {
                return Enumerable.Empty<byte>();
            }

            if (txFifoConfigRegionData.RegionHeader.RegionType != 17)
            {
                return Enumerable.Empty<byte>();
            }

            var regionData = txFifoConfigRegionData.RegionHeader.ToTlvArrayEnd();

            ushort version = 1;
            regionData.AddRange(BitConverter.GetBytes((ushort)txFifoConfigRegionData.Data.SpecialMemoryType));
            regionData.AddRange(BitConverter.GetBytes(version));
            regionData.AddRange(BitConverter.GetBytes(txFifoConfigRegionData.Data.Size));
            regionData.AddRange(BitConverter.GetBytes(txFifoConfigRegionData.Data.BaseAddress));
            regionData.AddRange(BitConverter.GetBytes(0));

            // Two separate buffers group the output rather than interleave it: first every (base
            // address, size) pair, then every (write, HBus write, read, fence) pointer set. FIFOs
            // A and B thus give A params, B params, A registers, B registers.
            var txFifoParamsBytes = new List<byte>();
            var txFifoRegisterDataBytes = new List<byte>();
            foreach (var txFifoConfigParam in txFifoConfigRegionData.Data.TxFifoConfigParams)
            {
                txFifoParamsBytes.AddRange(BitConverter.GetBytes(txFifoConfigParam.FifoParams.BaseAddress));
                txFifoParamsBytes.AddRange(BitConverter.GetBytes(txFifoConfigParam.FifoParams.Size));

                txFifoRegisterDataBytes.AddRange(BitConverter.GetBytes(txFifoConfigParam.FifoRegisterDataEntry.WrPtr));
                txFifoRegisterDataBytes.AddRange(BitConverter.GetBytes(txFifoConfigParam.FifoRegisterDataEntry.HBusWrPtr));
                txFifoRegisterDataBytes.AddRange(BitConverter.GetBytes(txFifoConfigParam.FifoRegisterDataEntry.RdPtr));
                txFifoRegisterDataBytes.AddRange(BitConverter.GetBytes(txFifoConfigParam.FifoRegisterDataEntry.FencePtr));
            }

            regionData.AddRange(txFifoParamsBytes);
            regionData.AddRange(txFifoRegisterDataBytes);

            txFifoConfigRegionData.RegionHeader.Length = regionData.Count;

            var tlv = new List<byte>();
            tlv.AddRange(txFifoConfigRegionData.RegionHeader.ToTlvArrayStart());
            tlv.AddRange(regionData);

            return tlv;
        }

        public static IEnumerable<byte> ToTlvArray(this YoyoDumpData<IPciIOsfRegionData> pciIOsfData)
        {
            // Returns empty only when the byte list or PciIOsfConfigData is null; an empty byte
            // list still writes a zero count, and a null Data throws.
            if (pciIOsfData == null || pciIOsfData.RegionHeader == null || pciIOsfData.Data.PciIOsfConfigData?.Data?.Any() == null)
            {
                return Enumerable.Empty<byte>();
            }

            var regionData = pciIOsfData.RegionHeader.ToTlvArrayEnd();

            // The layout is the payload byte count, two 4-byte zero fields, then the bytes
            // themselves.
            regionData.AddRange(BitConverter.GetBytes(pciIOsfData.Data.PciIOsfConfigData.Data.Count()));
            regionData.AddRange(BitConverter.GetBytes(0)); // Padding
            regionData.AddRange(BitConverter.GetBytes(0)); // Padding

            regionData.AddRange(pciIOsfData.Data.PciIOsfConfigData.Data);

            pciIOsfData.RegionHeader.Length = regionData.Count;

            var tlv = new List<byte>();
            tlv.AddRange(pciIOsfData.RegionHeader.ToTlvArrayStart());
            tlv.AddRange(regionData);

            return tlv;
        }

        public static IEnumerable<byte> ToTlvArray(this YoyoDumpData<IFwFifoRegionData> fifoData)
        {
            if (fifoData == null || fifoData.RegionHeader == null || fifoData.Data?.FiFoDataEntries?.Any() == null)
            {
                return Enumerable.Empty<byte>();
            }

            // The reader reads as many FIFO entries as the header's range count.
            fifoData.RegionHeader.NumberOfRanges = fifoData.Data.FiFoDataEntries.Count();
            var regionData = fifoData.RegionHeader.ToTlvArrayEnd();

            foreach (var fifoDataEntry in fifoData.Data.FiFoDataEntries)
            {
                // The entry length counts the FIFO bytes plus eight bytes per register: 2
                // registers and 16 FIFO bytes give 32. It excludes the length, index and
                // register-count fields written in front of it.
                var entryLength = (fifoDataEntry.FifoData?.Count() ?? 0) + (fifoDataEntry.Registers.Count() * 8);
                regionData.AddRange(BitConverter.GetBytes(entryLength));
                regionData.AddRange(BitConverter.GetBytes(fifoDataEntry.FifoIndex));
                regionData.AddRange(BitConverter.GetBytes(fifoDataEntry.Registers.Count()));

                // Each register becomes its address bytes followed by its value bytes, and all
                // registers come before the FIFO bytes.
                var registerData = fifoDataEntry.Registers.SelectMany(register => BitConverter.GetBytes(register.Address).Concat(BitConverter.GetBytes(register.Value)));
                regionData.AddRange(registerData);
                // A null FifoData is replaced by an empty sequence and stored back on the entry,
                // so the caller's object is changed.
                regionData.AddRange(fifoDataEntry.FifoData ?? (fifoDataEntry.FifoData = Enumerable.Empty<byte>()));
            }

            fifoData.RegionHeader.Length = regionData.Count;

            var tlv = new List<byte>();
            tlv.AddRange(fifoData.RegionHeader.ToTlvArrayStart());
            tlv.AddRange(regionData);

            return tlv;
        }

        /// <summary>
        /// NumberOfRanges is left as the header holds it; the body is produced entirely by
        /// DebugBufferFwRegionDataProvider from the given Data.
        /// </summary>
        public static IEnumerable<byte> ToTlvArray(this YoyoDumpData<IDebugBufferFwRegionData> debugDumpData)
        {
            if (debugDumpData == null || debugDumpData.RegionHeader == null)
            {
                return Enumerable.Empty<byte>();
            }

            var regionData = debugDumpData.RegionHeader.ToTlvArrayEnd();

            regionData.AddRange(DebugBufferFwRegionDataProvider.CreateNew().GetDebugBufferFwTlvData(debugDumpData.Data));

            debugDumpData.RegionHeader.Length = regionData.Count;

            var tlv = new List<byte>();
            tlv.AddRange(debugDumpData.RegionHeader.ToTlvArrayStart());
            tlv.AddRange(regionData);

            return tlv;
        }

        /// <summary>
        /// Same layout as the map region serializer, one fixed-length-4 range per entry; only a
        /// null wrapper is rejected.
        /// </summary>
        public static IEnumerable<byte> ToTlvArray(this YoyoDumpData<IFwRxFifoConfigRegion> rxFifoConfig)
        {
            if (rxFifoConfig == null)
            {
                return Enumerable.Empty<byte>();
            }

            rxFifoConfig.RegionHeader.NumberOfRanges = rxFifoConfig.Data.MapData.Count();

            var regionData = rxFifoConfig.RegionHeader.ToTlvArrayEnd();
            foreach (var mapDataEntry in rxFifoConfig.Data.MapData)
            {
                // Flatten all addresses to 4 byte i.e. BYTES = 4
                regionData.AddRange(BitConverter.GetBytes(4));
                regionData.AddRange(BitConverter.GetBytes(mapDataEntry.Address));
                regionData.AddRange(BitConverter.GetBytes(0));
                regionData.AddRange(BitConverter.GetBytes(mapDataEntry.Value));
            }

            rxFifoConfig.RegionHeader.Length = regionData.Count;

            var tlv = new List<byte>();
            tlv.AddRange(rxFifoConfig.RegionHeader.ToTlvArrayStart());
            tlv.AddRange(regionData);

            return tlv;
        }

        /// <summary>
        /// Builds the header tail, which follows the start bytes and is counted in Length: version,
        /// region id, range count, then the name. It returns a List so callers can append the body
        /// in place, and it reads NumberOfRanges when called.
        /// </summary>
        private static List<byte> ToTlvArrayEnd(this YoyoRegionHeader regionHeader)
        {
            var regionDataEnd = new List<byte>();
            regionDataEnd.AddRange(BitConverter.GetBytes(regionHeader.HeaderDescriptor.Version));
            regionDataEnd.AddRange(BitConverter.GetBytes(regionHeader.RegionId));
            regionDataEnd.AddRange(BitConverter.GetBytes(regionHeader.NumberOfRanges));

            // The name gets a trailing NUL that is counted in the length prefix: "abc" gives
            // length 4 and the bytes a, b, c, 0. A null name concatenates to just the NUL, length
            // 1.
            var nzAsciiRegionName = Encoding.ASCII.GetBytes(regionHeader.HeaderDescriptor.RegionName + "\0");
            regionDataEnd.AddRange(BitConverter.GetBytes(nzAsciiRegionName.Length));
            regionDataEnd.AddRange(nzAsciiRegionName);

            return regionDataEnd;
        }

        /// <summary>
        /// Writes the record start: region type and subtype narrowed to one byte each, subtype
        /// version as two bytes, then Length, which callers must set first. The result is a lazy
        /// Concat that is read when the caller adds it to its list.
        /// </summary>
        private static IEnumerable<byte> ToTlvArrayStart(this YoyoRegionHeader regionHeader)
        {
            return new byte[] { (byte)regionHeader.RegionType, (byte)regionHeader.RegionSubType }
                   .Concat(BitConverter.GetBytes((ushort)regionHeader.RegionSubTypeVer))
                   .Concat(BitConverter.GetBytes(regionHeader.Length));
        }
    }
}

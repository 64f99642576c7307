/*
 * Parses a debug-region TLV, declared in struct versions 1 to 3, into a region descriptor plus a
 * configuration whose layout depends on the region type. After the eight-byte debug header come
 * the region id, dump policy, type, sub-type, sub-type version, a reserved byte and a 32-byte
 * name. GetRegionConfigParams then reads the union that follows and fills at most one member of
 * RegionConfParams, chosen by RegionType, so the type byte must be parsed before the union.
 */
using System;
using System.Text;
using Evdaren.Data.Defs;
using Evdaren.Data.Tlv.Attributes;
using Evdaren.Data.Tlv.Types.Enum;

namespace Evdaren.Data.Tlv.Types
{
    [FwTlvType(FwTlvTypes.FwTlvTypeDbgRegion)]
    [FwTlvStructDebugType("FW_TLV_DEBUG_REGION_API_S_VER_1", 1)]
    [FwTlvStructDebugType("FW_TLV_DEBUG_REGION_API_S_VER_2", 2)]
    [FwTlvStructDebugType("FW_TLV_DEBUG_REGION_API_S_VER_3", 3)]
    public  class FwTlvTypeDbgRegion : FwTlvDebugTypeBase
    {
        public uint RegionId { get; }
        public FwTlvDebugRegionDumpPolicyType RegionDumpPolicy { get; }
        public FwEvdarenDbgRegionTypes RegionType { get; }
        public uint RegionSubType { get; }
        public uint RegionSubTypeVer { get; }
        internal byte Reserved { get; }
        public string RegionName { get; }
        /// <summary>
        /// Created up front so callers never see it null, even when the union is skipped for a
        /// short payload or for a region type with no configuration.
        /// </summary>
        public FwTlvTypeDbgRegionConfig RegionConfParams { get; } = new FwTlvTypeDbgRegionConfig();


        internal FwTlvTypeDbgRegion(byte[] byteArray) : base(byteArray)
        {
            if (byteArray.Length >= ParsingIndex + 4)
                RegionId = BitConverter.ToUInt16(byteArray, ParsingIndex);
            ParsingIndex += 2;
            if (byteArray.Length >= ParsingIndex + 2)
                RegionDumpPolicy = (FwTlvDebugRegionDumpPolicyType)BitConverter.ToUInt16(byteArray, ParsingIndex);
            ParsingIndex += 2;
            if (byteArray.Length >= ParsingIndex + 4)
                RegionType = (FwEvdarenDbgRegionTypes)byteArray[ParsingIndex];
            ParsingIndex += 1;
            if (byteArray.Length >= ParsingIndex + 1)
                RegionSubType = byteArray[ParsingIndex];
            ParsingIndex += 1;
            if (byteArray.Length >= ParsingIndex + 1)
                RegionSubTypeVer = byteArray[ParsingIndex];
            ParsingIndex += 1;
            if (byteArray.Length >= ParsingIndex + 1)
                Reserved = byteArray[ParsingIndex];
            ParsingIndex += 1;
            // The name is a fixed 32-byte UTF-8 field at offset 16; only trailing NULs are
            // trimmed, and the name stays null when those 32 bytes are not all present.
            if (byteArray.Length >= ParsingIndex + 32)
                RegionName = Encoding.UTF8.GetString(byteArray, ParsingIndex, 32).TrimEnd('\0');
            ParsingIndex += 32;

            // The union starts at offset 48 and needs 16 bytes, so a payload under 64 bytes leaves
            // every member of RegionConfParams unset and skips the type switch entirely.
            if (byteArray.Length >= ParsingIndex + 16)
                GetRegionConfigParams(byteArray);
        }

        /// <summary>
        /// Reads the union at ParsingIndex by RegionType and stores it in the matching
        /// RegionConfParams member. The caller guarantees 16 bytes, which covers every fixed-size
        /// read below. Some cases advance ParsingIndex while others read at fixed offsets from it,
        /// so its final value differs by case.
        /// </summary>
        private void GetRegionConfigParams(byte[] byteArray)
        {
            // Write position for the address loops in the FIFO and device-address cases; only one
            // case runs per call, so each loop starts from 0.
            int i = 0;

            switch (RegionType)
            {
                //RegionConfigParams==TlvOutputBitMask - UNION STRUCTURE
                case FwEvdarenDbgRegionTypes.FwTlvDebugRegionTypeTlv:
                    // A TLV-type region keeps just one output bit mask, the first word of the
                    // union.
                    RegionConfParams.TlvOutputBitMask = BitConverter.ToUInt32(byteArray, ParsingIndex);
                    break;

                //RegionConfigParams==InternalBuffer - UNION STRUCTURE
                case FwEvdarenDbgRegionTypes.FwTlvDebugRegionTypeInternalBuffer:
                    // An internal-buffer region holds three words read at fixed offsets 0, 4 and 8
                    // from the union start: allocation id, base address and size.
                    RegionConfParams.InternalBuffer = new FwTlvTypeDbgRegionInternalBuffer
                    {
                        AllocationId = BitConverter.ToUInt32(byteArray, ParsingIndex),
                        BaseAddress = BitConverter.ToUInt32(byteArray, ParsingIndex + 4),
                        SizeInBytes = BitConverter.ToUInt32(byteArray, ParsingIndex + 8)
                    };
                    break;

                //RegionConfigParams==DramAllocationId - UNION STRUCTURE
                case FwEvdarenDbgRegionTypes.FwTlvDebugRegionTypeDramBuffer:
                    // A DRAM-buffer region holds only the allocation id from the first word.
                    RegionConfParams.DramAllocationId = BitConverter.ToUInt32(byteArray, ParsingIndex);
                    break;

                //RegionConfigParams==Fifos - UNION STRUCTURE
                case FwEvdarenDbgRegionTypes.FwTlvDebugRegionTypeDeviceTxFifo:
                case FwEvdarenDbgRegionTypes.FwTlvDebugRegionTypeDeviceRxFifo:
                    // Tx and Rx FIFO regions share one layout: four words fill the two FIFO ids,
                    // the skip flag and the address offset, then every remaining whole word
                    // becomes an address. For example, a 72-byte payload leaves (72 - 64) / 4 = 2
                    // addresses, read at 64 and 68.
                    RegionConfParams.Fifos = new FwTlvTypeDbgRegionFifos();
                    i = 0;
                    RegionConfParams.Fifos.FifoIds[0] = BitConverter.ToUInt32(byteArray, ParsingIndex);
                    ParsingIndex += 4;
                    RegionConfParams.Fifos.FifoIds[1] = BitConverter.ToUInt32(byteArray, ParsingIndex);
                    ParsingIndex += 4;
                    RegionConfParams.Fifos.SkipFifoDataExtraction = BitConverter.ToUInt32(byteArray, ParsingIndex);
                    ParsingIndex += 4;
                    RegionConfParams.Fifos.AddressOffset = BitConverter.ToUInt32(byteArray, ParsingIndex);
                    ParsingIndex += 4;
                    // The array length and the loop count both come from the whole words left
                    // after ParsingIndex, so the loop fills every slot and never writes past the
                    // end.
                    RegionConfParams.Fifos.Addresses = new uint[(byteArray.Length - ParsingIndex) / 4];
                    while (ParsingIndex + 4 <= byteArray.Length)
                    {
                        RegionConfParams.Fifos.Addresses[i] = BitConverter.ToUInt32(byteArray, ParsingIndex);
                        ParsingIndex += 4;
                        i++;
                    }
                    break;

                //RegionConfigParams==ErrorTable - UNION STRUCTURE
                case FwEvdarenDbgRegionTypes.FwTlvDebugRegionTypeLmacErrorTable:
                case FwEvdarenDbgRegionTypes.FwTlvDebugRegionTypeUmacErrorTable:
                    // LMAC and UMAC error-table regions share one layout of four consecutive
                    // words: struct version, base address, size and address offset.
                    RegionConfParams.ErrorTable = new FwTlvTypeDbgRegionErrorTableInternal
                    {
                        StructVersion = BitConverter.ToUInt32(byteArray, ParsingIndex)
                    };
                    ParsingIndex += 4;
                    RegionConfParams.ErrorTable.BaseAddress = BitConverter.ToUInt32(byteArray, ParsingIndex);
                    ParsingIndex += 4;
                    RegionConfParams.ErrorTable.SizeInBytes = BitConverter.ToUInt32(byteArray, ParsingIndex);
                    ParsingIndex += 4;
                    RegionConfParams.ErrorTable.AddressOffset = BitConverter.ToUInt32(byteArray, ParsingIndex);
                    break;

                //RegionConfigParams==DeviceAddr - UNION STRUCTURE
                case FwEvdarenDbgRegionTypes.FwTlvDebugRegionTypeDeviceMemory:
                case FwEvdarenDbgRegionTypes.FwTlvDebugRegionTypeDevicePeripheryMac:
                case FwEvdarenDbgRegionTypes.FwTlvDebugRegionTypeDevicePeripheryPhy:
                case FwEvdarenDbgRegionTypes.FwTlvDebugRegionTypeDevicePeripheryAux:
                case FwEvdarenDbgRegionTypes.FwTlvDebugRegionTypeVm:
                case FwEvdarenDbgRegionTypes.FwTlvDebugRegionTypeCsr:
                case FwEvdarenDbgRegionTypes.FwTlvDebugRegionTypeDramImr:
                case FwEvdarenDbgRegionTypes.FwTlvDebugRegionTypePciIOsfConfig:
                case FwEvdarenDbgRegionTypes.FwTlvDebugRegionTypeDevicePeripheryMacRange:
                case FwEvdarenDbgRegionTypes.FwTlvDebugRegionTypeDevicePeripheryPhyRange:
                case FwEvdarenDbgRegionTypes.FwTlvDebugRegionTypeDevicePeripherySnpsDphyIp:
                    // All these device and periphery region types share the device-address layout:
                    // size and address offset come from the first two words, then whole words from
                    // offset 64 to the end of the payload are read as addresses.
                    RegionConfParams.DeviceAddr = new FwTlvTypeDbgDeviceAddress
                    {
                        SizeInBytes = BitConverter.ToUInt32(byteArray, ParsingIndex)
                    };
                    ParsingIndex += 4;
                    RegionConfParams.DeviceAddr.AddressOffset = BitConverter.ToUInt32(byteArray, ParsingIndex);
                    ParsingIndex += 12;
                    RegionConfParams.DeviceAddr.Addresses = new uint[(byteArray.Length - ParsingIndex) / 4];
                    while (ParsingIndex + 4 <= byteArray.Length)
                    {
                        RegionConfParams.DeviceAddr.Addresses[i] = BitConverter.ToUInt32(byteArray, ParsingIndex);
                        ParsingIndex += 4;
                        i++;
                    }
                    break;

                //RegionConfigParams==SpecialDeviceAddr - UNION STRUCTURE
                case FwEvdarenDbgRegionTypes.FwTlvDebugRegionTypeSpecialDeviceMemory:
                    // Two uint16 fields then three uint32 words are read at offsets 0, 2, 4, 8 and
                    // 12 from the union start, without moving ParsingIndex.
                    RegionConfParams.SpecialDeviceAddr = new FwTlvTypeDbgRegionSpecialDeviceAddress
                    {
                        SpecialAddrType = BitConverter.ToUInt16(byteArray, ParsingIndex),
                        SpecialStructVersion = BitConverter.ToUInt16(byteArray, ParsingIndex + 2),
                        BaseAddress = BitConverter.ToUInt32(byteArray, ParsingIndex + 4),
                        SizeInBytes = BitConverter.ToUInt32(byteArray, ParsingIndex + 8),
                        AddressOffset = BitConverter.ToUInt32(byteArray, ParsingIndex + 12)
                    };
                    break;

                //RegionConfigParams==DeviceAddr - UNION STRUCTURE
                case FwEvdarenDbgRegionTypes.FwTlvDebugRegionTypeDbgiSram:
                    // Uses the device-address shape but keeps exactly one address, taken from the
                    // third word, instead of a run of addresses to the end.
                    RegionConfParams.DeviceAddr = new FwTlvTypeDbgDeviceAddress
                    {
                        SizeInBytes = BitConverter.ToUInt32(byteArray, ParsingIndex),
                        AddressOffset = BitConverter.ToUInt32(byteArray, ParsingIndex + 4),
                        Addresses = new[] { BitConverter.ToUInt32(byteArray, ParsingIndex + 8) },
                    };
                    break;

                // Invalid and response-or-notification regions carry no configuration, so every
                // RegionConfParams member stays null.
                case FwEvdarenDbgRegionTypes.FwDebugTlvRegionTypeInvalid:
                case FwEvdarenDbgRegionTypes.FwTlvDebugRegionTypeFwRspOrNotification:
                    break;

                // Any other type value, including a byte outside the enum's named values, throws
                // ArgumentOutOfRangeException out of the constructor; this happens only when the
                // payload was long enough to reach the union.
                default:
                    throw new ArgumentOutOfRangeException(nameof(RegionType), $"{nameof(RegionType)} = {RegionType}");
            }
        }
    }
}

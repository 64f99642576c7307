/*
 * Parses a debug config-set TLV. After the base's eight-byte header come a time point, a
 * config-set type and an address offset at offsets 8, 12 and 16, then a variable-length run of
 * uint32 addresses filling the rest of the payload.
 */
using System;
using Evdaren.Data.Tlv.Types;
using Evdaren.Data.Tlv.Attributes;
using Evdaren.Data.Tlv.Types.Enum;

namespace Evdaren.Data.Tlv.Types
{
    [FwTlvType(FwTlvTypes.FwTlvTypeDbgConfigSet)]
    [FwTlvStructDebugType("FW_TLV_DEBUG_CONFIG_SET_API_S_VER_1", 1)]
    public class FwTlvTypeDbgConfigSet : FwTlvDebugTypeBase
    {
        internal FwTlvTypeDbgConfigSet(byte[] byteArray) : base(byteArray)
        {
            if (byteArray.Length >= ParsingIndex + 4)
                TimePoint = BitConverter.ToUInt32(byteArray, ParsingIndex);
            ParsingIndex += 4;
            if (byteArray.Length >= ParsingIndex + 4)
                ConfigSetType = BitConverter.ToUInt32(byteArray, ParsingIndex);
            ParsingIndex += 4;
            if (byteArray.Length >= ParsingIndex + 4)
                AddressOffset = BitConverter.ToUInt32(byteArray, ParsingIndex);
            ParsingIndex += 4;

            // Extract all addresses
            var numOfAddresses = Math.Max(0, (byteArray.Length - ParsingIndex) / 4);
            // For a 28-byte payload, (28 - 20) / 4 gives 2 addresses; a payload shorter than 20
            // bytes gives no addresses.
            Addresses = new uint[numOfAddresses];
            for (int i = 0; i < numOfAddresses; i++)
            {
                // Each word is copied into its own four-byte buffer before conversion, which gives
                // the same value as converting at the offset directly.
                var uint32Bytes = new byte[4];
                Array.Copy(byteArray, ParsingIndex + (i * 4), uint32Bytes, 0, 4);
                Addresses[i] = BitConverter.ToUInt32(uint32Bytes, 0);
            }
        }

        public uint TimePoint { get; }
        public uint ConfigSetType { get; }
        public uint AddressOffset { get; }
        public uint[] Addresses { get; }
    }

}

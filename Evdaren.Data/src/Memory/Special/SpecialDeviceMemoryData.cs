using System;

namespace Evdaren.Data.Memory.Special
{
    /// <summary>
    /// The 16-byte header of a special device memory region: address type and struct version
    /// (two bytes each), then base address, size and address offset (four bytes each).
    /// </summary>
    public class SpecialDeviceMemoryData : IEquatable<SpecialDeviceMemoryData>
    {
        public const int HeaderSize = 16;

        public SpecialDeviceMemoryData()
        {
        }

        public SpecialDeviceMemoryData(byte[] data)
        {
            SpecialAddrType = BitConverter.ToUInt16(data, 0);
            StructVersion = BitConverter.ToUInt16(data, 2);
            BaseAddress = BitConverter.ToUInt32(data, 4);
            SizeInBytes = BitConverter.ToUInt32(data, 8);
            AddressOffset = BitConverter.ToUInt32(data, 12);
        }

        public ushort SpecialAddrType { get; set; }

        public ushort StructVersion { get; set; }

        public uint BaseAddress { get; set; }

        public uint SizeInBytes { get; set; }

        public uint AddressOffset { get; set; }

        public bool Equals(SpecialDeviceMemoryData other) =>
            other != null && SpecialAddrType == other.SpecialAddrType && StructVersion == other.StructVersion &&
            BaseAddress == other.BaseAddress && SizeInBytes == other.SizeInBytes && AddressOffset == other.AddressOffset;

        public override bool Equals(object obj) => obj is SpecialDeviceMemoryData other && Equals(other);

        public override int GetHashCode() => HashCode.Combine(SpecialAddrType, StructVersion, BaseAddress, SizeInBytes, AddressOffset);
    }
}

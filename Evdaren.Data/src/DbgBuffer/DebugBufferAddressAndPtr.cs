using System;

namespace Evdaren.Data.DbgBuffer
{
    /// <summary>
    /// Base address, size and write pointer of one debug buffer.
    /// </summary>
    public class DebugBufferAddressAndPtr : IEquatable<DebugBufferAddressAndPtr>
    {
        public uint BaseAddress { get; set; }

        public uint Size { get; set; }

        public uint WrPtr { get; set; }

        public bool Equals(DebugBufferAddressAndPtr other) =>
            other != null && BaseAddress == other.BaseAddress && Size == other.Size && WrPtr == other.WrPtr;

        public override bool Equals(object obj) => obj is DebugBufferAddressAndPtr other && Equals(other);

        public override int GetHashCode() => HashCode.Combine(BaseAddress, Size, WrPtr);
    }

    /// <summary>
    /// Write pointer and wrap count of one DRAM buffer. A struct of two uints, because the reader
    /// sizes the pointer block with Marshal.SizeOf.
    /// </summary>
    public struct DebugBufferPtr
    {
        public uint WrPtr { get; set; }

        public uint WrpCnt { get; set; }
    }
}

using System;
using System.Linq;
using Evdaren.Data.Pci.Data.Ver0;
using Evdaren.Data.Pci.Data.Ver1;
using Evdaren.Data.Pci.Data.Ver2;

namespace Evdaren.Data.Pci.Data
{
    /// <summary>
    /// Reads little-endian fields one after the other; past the end of the data it reads zeros.
    /// </summary>
    internal class PciIOsfDataReader
    {
        private readonly byte[] m_Data;
        private int m_Offset;

        internal PciIOsfDataReader(byte[] data) => m_Data = data;

        /// <summary>
        /// Reads the low byte first, and the offset advances even past the end, so every later
        /// field also reads as zero. For bytes 0x34 then 0x12, UShort gives 0x1234.
        /// </summary>
        private ulong Read(int size)
        {
            ulong value = 0;
            for (var i = 0; i < size; i++, m_Offset++)
            {
                if (m_Offset < m_Data.Length)
                {
                    value |= (ulong)m_Data[m_Offset] << (8 * i);
                }
            }
            return value;
        }

        internal byte Byte() => (byte)Read(1);
        internal ushort UShort() => (ushort)Read(2);
        internal uint UInt() => (uint)Read(4);
    }

    /// <summary>
    /// The first 16 bytes, common to every version.
    /// </summary>
    internal abstract class PciIOsfDataStructBase : IPciIOsfDataStruct
    {
        /// <summary>
        /// Fields are read strictly in declaration order from offset 0. Moving a line here shifts
        /// the bytes that every later property gets.
        /// </summary>
        protected PciIOsfDataStructBase(PciIOsfDataReader reader)
        {
            VendorId = reader.UShort();
            DeviceId = reader.UShort();
            Command = reader.UShort();
            Status = reader.UShort();
            RevisionId = reader.Byte();
            ProgIf = reader.Byte();
            SubClass = reader.Byte();
            BaseClass = reader.Byte();
            CacheLineSize = reader.Byte();
            LatencyTimer = reader.Byte();
            HeaderType = reader.Byte();
            Bist = reader.Byte();
        }

        public ushort VendorId { get; }
        public ushort DeviceId { get; }
        public ushort Command { get; }
        public ushort Status { get; }
        public byte RevisionId { get; }
        public byte ProgIf { get; }
        public byte SubClass { get; }
        public byte BaseClass { get; }
        public byte CacheLineSize { get; }
        public byte LatencyTimer { get; }
        public byte HeaderType { get; }
        public byte Bist { get; }
    }

    internal class PciIOsfDataStructVer0 : PciIOsfDataStructBase, IPciIOsfDataStructVer0
    {
        /// <summary>
        /// This runs after the base has used 16 bytes, so the base address registers start at byte
        /// 16. Ver0 reads 64 bytes in all.
        /// </summary>
        internal PciIOsfDataStructVer0(PciIOsfDataReader reader) : base(reader)
        {
            // ToArray makes the six reads happen here, before CardbusCisPtr. A lazy sequence would
            // read later bytes when first used.
            BaseAddresses = Enumerable.Range(0, 6).Select(_ => reader.UInt()).ToArray();
            CardbusCisPtr = reader.UInt();
            SubsystemVendorId = reader.UShort();
            SubsystemId = reader.UShort();
            ExpansionRomBaseAddress = reader.UInt();
            CapabilitiesPtr = reader.Byte();
            // These seven bytes are read only to keep the fields after them at their offsets.
            reader.Byte(); reader.UShort(); reader.UInt(); // reserved
            InterruptLine = reader.Byte();
            InterruptPin = reader.Byte();
            MinGrant = reader.Byte();
            MaxLatency = reader.Byte();
        }

        public uint[] BaseAddresses { get; }
        public uint CardbusCisPtr { get; }
        public ushort SubsystemVendorId { get; }
        public ushort SubsystemId { get; }
        public uint ExpansionRomBaseAddress { get; }
        public byte CapabilitiesPtr { get; }
        public byte InterruptLine { get; }
        public byte InterruptPin { get; }
        public byte MinGrant { get; }
        public byte MaxLatency { get; }
    }

    internal class PciIOsfDataStructVer1 : PciIOsfDataStructBase, IPciIOsfDataStructVer1
    {
        internal PciIOsfDataStructVer1(PciIOsfDataReader reader) : base(reader)
        {
            BaseAddresses = new[] { reader.UInt(), reader.UInt() };
            PrimaryBus = reader.Byte();
            SecondaryBus = reader.Byte();
            SubordinateBus = reader.Byte();
            SecondaryLatency = reader.Byte();
            IoBase = reader.Byte();
            IoLimit = reader.Byte();
            SecondaryStatus = reader.UShort();
            MemoryBase = reader.UShort();
            MemoryLimit = reader.UShort();
            // These sixteen bytes are read and dropped so that CapabilitiesPtr lands at its
            // offset.
            reader.UInt(); reader.UInt(); reader.UInt(); reader.UInt(); // prefetchable range and upper halves
            CapabilitiesPtr = reader.Byte();
            reader.Byte(); reader.UShort(); // reserved
            InterruptLine = reader.Byte();
            InterruptPin = reader.Byte();
            BridgeControl = reader.UShort();
        }

        public uint[] BaseAddresses { get; }
        public byte PrimaryBus { get; }
        public byte SecondaryBus { get; }
        public byte SubordinateBus { get; }
        public byte SecondaryLatency { get; }
        public byte IoBase { get; }
        public byte IoLimit { get; }
        public ushort SecondaryStatus { get; }
        public ushort MemoryBase { get; }
        public ushort MemoryLimit { get; }
        public byte CapabilitiesPtr { get; }
        public byte InterruptLine { get; }
        public byte InterruptPin { get; }
        public ushort BridgeControl { get; }
    }

    internal class PciIOsfDataStructVer2 : PciIOsfDataStructBase, IPciIOsfDataStructVer2
    {
        internal PciIOsfDataStructVer2(PciIOsfDataReader reader) : base(reader)
        {
            // The header continues on the same reader, right after the 16 common bytes.
            Header = new PciIOsfDataHeaderVer2(reader);
        }

        public IPciIOsfDataHeaderVer2 Header { get; }
    }

    internal class PciIOsfDataHeaderVer2 : IPciIOsfDataHeaderVer2
    {
        /// <summary>
        /// Two ranges: IO, then memory.
        /// </summary>
        private const int RangesCount = 2;

        internal PciIOsfDataHeaderVer2(PciIOsfDataReader reader)
        {
            SocketRegistersBaseAddress = reader.UInt();
            CapabilitiesPtr = reader.Byte();
            Reserved = reader.Byte();
            SecondaryStatus = reader.UShort();
            PrimaryBus = reader.Byte();
            SecondaryBus = reader.Byte();
            SubordinateBus = reader.Byte();
            SecondaryLatency = reader.Byte();
            // Base is read before limit because arguments are evaluated left to right. ToArray
            // forces both ranges to be read before InterruptLine.
            Range = Enumerable.Range(0, RangesCount).Select(_ => (IPciIOsfRangeData)new PciIOsfRangeData(reader.UInt(), reader.UInt())).ToArray();
            InterruptLine = reader.Byte();
            InterruptPin = reader.Byte();
            BridgeControl = reader.UShort();
        }

        public uint SocketRegistersBaseAddress { get; }
        public byte CapabilitiesPtr { get; }
        public byte Reserved { get; }
        public ushort SecondaryStatus { get; }
        public byte PrimaryBus { get; }
        public byte SecondaryBus { get; }
        public byte SubordinateBus { get; }
        public byte SecondaryLatency { get; }
        public IPciIOsfRangeData[] Range { get; }
        public byte InterruptLine { get; }
        public byte InterruptPin { get; }
        public ushort BridgeControl { get; }
    }

    internal class PciIOsfRangeData : IPciIOsfRangeData
    {
        internal PciIOsfRangeData(uint @base, uint limit)
        {
            Base = @base;
            Limit = limit;
        }

        public uint Base { get; }
        public uint Limit { get; }
    }
}

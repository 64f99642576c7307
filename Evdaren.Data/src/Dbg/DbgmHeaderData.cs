using System;
using System.Text;
using Evdaren.Data.Tlv.Types.Enum;

namespace Evdaren.Data.Dbg
{
    /// <summary>
    /// Header of a debug monitor buffer: where the firmware was writing (write pointer, base
    /// pointer, wrap count), the buffer size and the current fragment. The dump writer stores
    /// CurrentFragmentOffset, DbgWrapsCount, CurrentFragment and RangeSize, and the dump reader
    /// hands them back in the same constructor positions. The BT decoder of 009 passes the
    /// parameters by name.
    /// </summary>
    public class DbgmHeaderData
    {
        /// <param name="writePointer">write pointer</param>
        /// <param name="basePointer">base pointer</param>
        /// <param name="wrapsCount">wrap count</param>
        /// <param name="bufferSize">buffer size in bytes</param>
        /// <param name="currentFragment">current fragment</param>
        /// <param name="currentFragmentOffset">offset in the current fragment</param>
        /// <param name="numberOfRanges">number of ranges the buffer is described with</param>
        public DbgmHeaderData(int writePointer, int basePointer, int wrapsCount, int bufferSize, int currentFragment, int currentFragmentOffset, int numberOfRanges)
        {
            DbgWritePointer = writePointer;
            DbgBasePointer = basePointer;
            DbgWrapsCount = wrapsCount;
            BufferSize = bufferSize;
            CurrentFragment = currentFragment;
            CurrentFragmentOffset = currentFragmentOffset;
            NumberOfRanges = numberOfRanges;
        }

        /// <summary>
        /// Header from a decoded header chunk and the length of the buffer content.
        /// </summary>
        public DbgmHeaderData(DbgmHeaderDataDescriptor descriptor, int bufferSize)
            : this(descriptor.WritePointer, descriptor.BasePointer, descriptor.WrapsCount, bufferSize,
                   descriptor.CurrentFragment, descriptor.CurrentFragmentOffset, 1)
        {
            AllocationId = descriptor.AllocationId;
        }

        public int DbgWritePointer { get; }

        public int DbgBasePointer { get; }

        public int DbgWrapsCount { get; }

        public int BufferSize { get; }

        /// <summary>
        /// Size of the one range the buffer is written as.
        /// </summary>
        public int RangeSize => BufferSize;

        public int CurrentFragment { get; }

        public int CurrentFragmentOffset { get; }

        public int NumberOfRanges { get; }

        /// <summary>
        /// The buffer's allocation id (<see cref="AllocationIds"/>).
        /// </summary>
        public int AllocationId { get; set; }

        /// <summary>
        /// The key=value lines of the text listing; each ends with a newline.
        /// </summary>
        public string ToStringYoyoFormat()
        {
            var builder = new StringBuilder();
            builder.AppendLine($"AllocationId={AllocationId}");
            builder.AppendLine($"wrPtr=0x{DbgWritePointer:X8}");
            builder.AppendLine($"basePtr=0x{DbgBasePointer:X8}");
            builder.AppendLine($"wrapsCnt=0x{DbgWrapsCount:X8}");
            builder.AppendLine($"curFrag=0x{CurrentFragment:X8}");
            builder.AppendLine($"curFragOffset=0x{CurrentFragmentOffset:X8}");
            return builder.ToString();
        }

        public override string ToString() =>
            string.Format("wrPtr = 0x{0:X8} , basePtr = 0x{1:X8} , wrapsCnt = 0x{2:X8}", DbgWritePointer, DbgBasePointer, DbgWrapsCount);
    }

    /// <summary>
    /// Decoded header chunk of a debug monitor region: allocation id, write pointer, base pointer,
    /// wrap count, current fragment and its offset, 4 bytes each. Fields the chunk is too short
    /// for stay 0; with no allocation id the buffer counts as a fake allocation (-1).
    /// </summary>
    public class DbgmHeaderDataDescriptor
    {
        public DbgmHeaderDataDescriptor(int allocationId)
        {
            AllocationId = allocationId;
        }

        public DbgmHeaderDataDescriptor(byte[] data)
        {
            int Read(int index) => (index + 1) * sizeof(int) <= data.Length ? BitConverter.ToInt32(data, index * sizeof(int)) : 0;

            AllocationId = data.Length >= sizeof(int) ? Read(0) : (int)AllocationIds.FwTlvDebugAllocationIdFake;
            WritePointer = Read(1);
            BasePointer = Read(2);
            WrapsCount = Read(3);
            CurrentFragment = Read(4);
            CurrentFragmentOffset = Read(5);
        }

        public int AllocationId { get; }

        public int WritePointer { get; }

        public int BasePointer { get; }

        public int WrapsCount { get; }

        public int CurrentFragment { get; }

        public int CurrentFragmentOffset { get; }
    }
}

/*
 * Adds program-counter sampling to an LMAC debug packet. The base constructor performs the full
 * LMAC decoding first. This class then reads flag bits from the first data word and keeps static
 * memory layouts, loaded once from a.lst and umac_fw.lst under DevtracePath. The static lookup
 * helpers use those layouts to turn addresses into function or global names, picking the layout by
 * CurCpuIndex.
 */
using LdbgParser.Packets.Attributes;
using LdbgParser.Parsers;
using LdbgParser.Printers;
using Types.Extensions.String;

namespace LdbgParser.Packets.Wifi.WifiPackets
{
    [PacketData(Name = "PC Sampling")]
    class PcSamplingPacket : LmacDebugPacket
    {
        /// <summary>
        /// Bit positions in DataArray[0]: bit 31 is the PC sample flag, bit 30 the trace type, and
        /// bits 28-29 the function type.
        /// </summary>
        private const int PcSamplePos      = 31;
        private const int PcOrFuncSamplePos = 30;
        private const int PcTraceTypePos   = 30;
        private const int PcTraceJump      = 0x3;
        private const int PcTraceFunc      = 0x2;
        private const int FuncTypePos      = 28;
        private const int FuncTypeDirect   = 0;
        private const int FuncTypeIndirect = 1;
        private const int FuncTypeInterrupt = 2;
        private const int FuncTypeSample2   = 3;

        private uint m_FuncType;
        private bool m_JumpPc;
        private uint m_PcSample;
        /// <summary>
        /// Slot 0 holds the a.lst layout and slot 1 the umac_fw.lst layout; the array is shared by
        /// every instance and built at most once.
        /// </summary>
        public static MemoryLayout[]    MemLayoutArr;
        /// <summary>
        /// Set when a.lst cannot be loaded; from then on both lookup helpers return
        /// "__undefined__".
        /// </summary>
        private static bool             GenericMode;
        /// <summary>
        /// Indexes MemLayoutArr, so it must be 0 or 1; it is not assigned in this class.
        /// </summary>
        public static uint              CurCpuIndex;
        public  uint                    Index;
        public static uint              SuspiciousSampleCnt;
        public static uint              PcJumpCnt;
        public static uint              PcDirectFuncCnt;

        private static void InitMemLayout(string devtracePath)
        {
            // The array is created once per process, so a later call with a different devtracePath
            // reuses the first layouts, and a failed load is never retried.
            if (MemLayoutArr == null)
            {
                MemLayoutArr = new MemoryLayout[2];

                try
                {
                    var memLayoutFilePath = StringExtensions.AlignFilePathToLongPath(System.IO.Path.Combine(devtracePath, "a.lst"));

                    MemLayoutArr[0] = new MemoryLayout(memLayoutFilePath);
                }
                catch
                {
                    GenericMode = true;
                    return;
                }

                try
                {
                    var memLayoutFilePath = StringExtensions.AlignFilePathToLongPath(System.IO.Path.Combine(devtracePath, "umac_fw.lst"));

                    MemLayoutArr[1] = new MemoryLayout(memLayoutFilePath);
                }
                catch
                {
                    // A missing umac_fw.lst only empties slot 1, so lookups with CurCpuIndex 1
                    // return "__undefined__" unless the other-CPU fallback finds the name.
                    MemLayoutArr[1] = null;
                }
            }
        }

        public static string GetGlobalAddressName(uint address, string devtracePath)
        {
            InitMemLayout(devtracePath);

            if (GenericMode)
            {
                return "__undefined__";
            }

            var name = string.Empty;

            // "__undefined__" is returned both when the current CPU has no layout and when the
            // layout has no global at that address.
            if (MemLayoutArr[CurCpuIndex] != null && MemLayoutArr[CurCpuIndex].GetGlobalName(address, out name))
            {
                return name;
            }

            return "__undefined__";
        }

        public static string GetFuncAddressName(uint address, string devtracePath)
        {
            InitMemLayout(devtracePath);

            if (GenericMode || MemLayoutArr[CurCpuIndex] == null)
            {
                return "__undefined__";
            }

            var name = MemLayoutArr[CurCpuIndex].Pc2Func(address);

            // When the current CPU's layout has no function for the address, the other CPU's
            // layout is tried, and its name is used only if it finds one.
            if (name == "__undefined__")
            {
                // In some cases we have pc that is inter CPU->ROM
                var notCurrentCpu = CurCpuIndex == 0 ? 1 : 0;

                if (MemLayoutArr[notCurrentCpu] != null)
                {
                    var nameTemp = MemLayoutArr[notCurrentCpu].Pc2Func(address);

                    if (nameTemp != "__undefined__")
                    {
                        name = nameTemp;
                    }
                }
            }
            return name;
        }

        /// <summary>
        /// cpuIndex is stored in Index only; the static CurCpuIndex used by the lookups is left
        /// unchanged.
        /// </summary>
        public PcSamplingPacket(DebugPacketInfo debugPacketInfo, uint cpuIndex) : base(debugPacketInfo)
        {
            DebugpacketStringbuilder = new WifiUsnifferPrinter();
            Index = cpuIndex;
            // Example: DataArray[0] = 0xD000_0000 gives function type 1, PC sample flag 1 and jump
            // PC true, since the top nibble 1101 sets bits 31, 30 and 28.
            m_FuncType = (DataArray[0] >> FuncTypePos) & 0x03;
            m_PcSample = (DataArray[0] >> PcSamplePos) & 0x01;
            m_JumpPc   = ((DataArray[0] >> PcTraceTypePos) & 0x01) == 0x01;

            InitMemLayout(debugPacketInfo.Config.DevtracePath);
        }
    }
}

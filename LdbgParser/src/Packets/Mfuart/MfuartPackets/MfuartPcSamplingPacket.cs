using System.IO;
using LdbgParser.Parsers;
using LdbgParser.Printers;
using LdbgParser.Packets.Attributes;
using System.Linq;

namespace LdbgParser.Packets.Mfuart.MfuartPackets
{
    [PacketData(Name="MFUART PC")]
    internal class MfuartPcSamplingPacket : MfuartUsnifferDebugPacket
    {
        private uint m_FuncType;
        private bool m_JumpPc;
        private uint m_PcSample;
        private const int PcSamplePos = 31;
        private const int PcOrFuncSamplePos = 30;
        private const int FuncTypePos = 28;
        internal static MfuartMemoryLayout MemLayout;
        private static bool GenericMode;
        public static uint SuspiciousSampleCnt;
        public static uint PcJumpCnt;
        public static uint PcDirectFuncCnt;
        
        /// <summary>
        /// Loads the layout once per process; a failed load switches to generic mode until a later
        /// call loads the layout, possibly from another path.
        /// </summary>
        private static void InitMemLayout(string devtracePath = "")
        {
            if (MemLayout != null) return;

            try
            {
                MemLayout = new MfuartMemoryLayout(Path.Combine(devtracePath, "mfuart.lst"),
                                                   Path.Combine(devtracePath, "mfuart.map"));
                GenericMode = false;
            }
            catch
            {
                GenericMode = true;
            }
        }

        /// <summary>
        /// Gets the name of the address.
        /// </summary>
        /// <param name="address">The address.</param>
        public static string GetGlobalAddressName(uint address)
        {
            var undefName = "__undefined__";

            // singleton via static get will result in st2 state being out of sync
            InitMemLayout();


            // Generic mode means the layout files could not be read, so every lookup answers the
            // placeholder name.
            if (GenericMode) return undefName;

            if (MemLayout != null && MemLayout.GetGlobalName(address, out var name))
                return name;
            
            return undefName;
        }

        /// <summary>
        /// Gets the name of the function address.
        /// </summary>
        /// <param name="address">The address.</param>
        public static string GetFuncAddressName(uint address)
        {
            // singleton via static get will result in st2 state being out of sync
            InitMemLayout();
            
            if (GenericMode || MemLayout == null)
                return "__undefined__";

            return MemLayout.Pc2Func(address);
        }

        public MfuartPcSamplingPacket(DebugPacketInfo debugPacketInfo)
            : base(debugPacketInfo)
        {
            // make sure parent ctor didn't fail
            if (Fields == null || !Fields.Any())
            {
                ValidSample = false;
                return;
            }
            
            DebugpacketStringbuilder = new MfuartUsnifferPrinter();
            // Bits 28-29 hold the function type, bit 30 the jump flag and bit 31 the sample flag;
            // e.g. 0xD0000000 gives type 1, jump true, sample 1.
            m_FuncType = (DataArray[0] >> FuncTypePos) & 0b11;
            m_PcSample = (DataArray[0] >> PcSamplePos) & 0b1;
            m_JumpPc = ((DataArray[0] >> PcOrFuncSamplePos) & 0b1) == 1;
            // First call wins: the devtrace path of the first PC packet decides which layout files
            // are used.
            InitMemLayout(debugPacketInfo.Config.DevtracePath);
        }
        
    }
}

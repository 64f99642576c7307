/*
 * Offset provider for Lmac2 images. It tries three source ranges in a fixed order, and the first
 * range that contains the address decides the offset.
 */
using Elf.Core.API.Sections.SymbolTable;
using Elf.Core.API.ValvoTix.DataProviders.AddressMapper;
using Elf.Core.Imp.Service.ValvoTix.DataProviders.Base;

namespace Elf.Core.Imp.Service.ValvoTix.DataProviders.Lmac2
{
    internal class Lmac2DataProvider : DataProviderBase
    {
        private const string PhysicalLmacDccmStart1 = "g_physicalCpu1DccmStart";
        private const string PhysicalLmacDccmSize1 = "g_physicalCpu1DccmSize";

        private const string PhysicalLmacDccmStart2 = "g_lmacDccmStart";
        private const string PhysicalLmacDccmSize2 = "g_lmacDccmSize";
        private const string PhysicalLmac2DccmStart = "g_physicalLmac2DccmStart";
        private const string PhysicalLmacSharedMemStart = "g_lmac1DataStart";
        private const string PhysicalLmacSharedMemSize = "g_lmac1DataSize";
        private const string PhysicalLmac2SharedMemStart = "g_lmac2DataStart";

        public Lmac2DataProvider(ISymbolTableSection symbolTableSection, IVariablesAddressMapper variablesAddressMapper) : base(symbolTableSection, variablesAddressMapper)
        {
        }

        public override uint GetVariableOffset(uint variableAddress)
        {
            ISymbolTableSection symbolTableSection = GetSymbolTableSection();

            // First try the g_lmacDccmStart range, mapped to g_physicalLmac2DccmStart. If the
            // ranges overlap, this one wins.
            if (VariablesAddressMapper.TryMapAddress(symbolTableSection, PhysicalLmacDccmStart2, PhysicalLmacDccmSize2, PhysicalLmac2DccmStart, variableAddress, out uint offset))
            {
                return offset;
            }

            // Then try the g_physicalCpu1DccmStart range, mapped to the same Lmac2 DCCM target.
            // The offset variable is reused, because a failed call has just reset it to 0.
            if (VariablesAddressMapper.TryMapAddress(symbolTableSection, PhysicalLmacDccmStart1, PhysicalLmacDccmSize1, PhysicalLmac2DccmStart, variableAddress, out offset))
            {
                return offset;
            }

            // Last, try the shared data range that starts at g_lmac1DataStart, mapped to
            // g_lmac2DataStart. If this also fails, 0 is returned.
            VariablesAddressMapper.TryMapAddress(symbolTableSection, PhysicalLmacSharedMemStart, PhysicalLmacSharedMemSize, PhysicalLmac2SharedMemStart, variableAddress, out offset);
            return offset;
        }
    }
}

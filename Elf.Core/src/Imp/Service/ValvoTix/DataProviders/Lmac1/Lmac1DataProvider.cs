/*
 * Offset provider for Lmac images. It maps addresses inside the g_lmacDccmStart range toward
 * g_physicalLmac1DccmStart.
 */
using Elf.Core.API.Sections.SymbolTable;
using Elf.Core.API.ValvoTix.DataProviders.AddressMapper;
using Elf.Core.Imp.Service.ValvoTix.DataProviders.Base;

namespace Elf.Core.Imp.Service.ValvoTix.DataProviders.Lmac1
{
    internal class Lmac1DataProvider : DataProviderBase
    {
        private const string PhysicalLmacDccmStart = "g_physicalLmac1DccmStart";
        private const string PhysicalLmacDccmSize = "g_physicalLmac1DccmSize";
        private const string LmacDccmStart = "g_lmacDccmStart";

        public Lmac1DataProvider(ISymbolTableSection symbolTableSection, IVariablesAddressMapper variablesAddressMapper) : base(symbolTableSection, variablesAddressMapper)
        {
        }

        public override uint GetVariableOffset(uint variableAddress)
        {
            ISymbolTableSection symbolTableSection = GetSymbolTableSection();

            // The range start is g_lmacDccmStart and the length comes from the physical size
            // symbol. The mapper's result is ignored, because a failed mapping already leaves
            // offset at 0.
            VariablesAddressMapper.TryMapAddress(symbolTableSection, LmacDccmStart, PhysicalLmacDccmSize, PhysicalLmacDccmStart, variableAddress, out uint offset);
            return offset;
        }
    }
}

/*
 * Offset provider for Rcm images. It maps addresses in the g_rcmDccmStart range toward the
 * physical Rcm1 DCCM start.
 */
using Elf.Core.API.Sections.SymbolTable;
using Elf.Core.API.ValvoTix.DataProviders.AddressMapper;
using Elf.Core.Imp.Service.ValvoTix.DataProviders.Base;

namespace Elf.Core.Imp.Service.ValvoTix.DataProviders.Rcm
{
    internal class RcmDataProvider : DataProviderBase
    {
        private const string PhysicalRcmDccmStart = "g_physicalRcm1DccmStart";
        private const string PhysicalRcmDccmSize = "g_physicalRcm1DccmSize";
        private const string RcmDccmStart = "g_rcmDccmStart";

        public RcmDataProvider(ISymbolTableSection symbolTableSection, IVariablesAddressMapper variablesAddressMapper) : base(symbolTableSection, variablesAddressMapper)
        {
        }

        public override uint GetVariableOffset(uint variableAddress)
        {
            ISymbolTableSection symbolTableSection = GetSymbolTableSection();

            // The range is g_rcmDccmStart plus the physical Rcm1 size. When any symbol is missing
            // or the address falls outside the range, offset stays 0.
            VariablesAddressMapper.TryMapAddress(symbolTableSection, RcmDccmStart, PhysicalRcmDccmSize, PhysicalRcmDccmStart, variableAddress, out uint offset);
            return offset;
        }
    }
}

/*
 * Offset provider for Tcm images. It maps addresses in the g_tcmDccmStart range toward the
 * physical Tcm1 DCCM start.
 */
using Elf.Core.API.Sections.SymbolTable;
using Elf.Core.API.ValvoTix.DataProviders.AddressMapper;
using Elf.Core.Imp.Service.ValvoTix.DataProviders.Base;

namespace Elf.Core.Imp.Service.ValvoTix.DataProviders.Tcm
{
    internal class TcmDataProvider : DataProviderBase
    {
        private const string PhysicalTcmDccmStart = "g_physicalTcm1DccmStart";
        private const string PhysicalTcmDccmSize = "g_physicalTcm1DccmSize";
        private const string TcmDccmStart = "g_tcmDccmStart";

        public TcmDataProvider(ISymbolTableSection symbolTableSection, IVariablesAddressMapper variablesAddressMapper) : base(symbolTableSection, variablesAddressMapper)
        {
        }

        public override uint GetVariableOffset(uint variableAddress)
        {
            ISymbolTableSection symbolTableSection = GetSymbolTableSection();

            // The range is g_tcmDccmStart plus the physical Tcm1 size. When any symbol is missing
            // or the address falls outside the range, offset stays 0.
            VariablesAddressMapper.TryMapAddress(symbolTableSection, TcmDccmStart, PhysicalTcmDccmSize, PhysicalTcmDccmStart, variableAddress, out uint offset);
            return offset;
        }
    }
}

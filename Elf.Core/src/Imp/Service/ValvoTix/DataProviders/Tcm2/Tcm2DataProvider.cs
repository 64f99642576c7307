/*
 * Offset provider for Tcm2 images. It uses the same g_tcmDccmStart source range as
 * TcmDataProvider, but with Tcm2 size and target symbols.
 */
using Elf.Core.API.Sections.SymbolTable;
using Elf.Core.API.ValvoTix.DataProviders.AddressMapper;
using Elf.Core.Imp.Service.ValvoTix.DataProviders.Base;

namespace Elf.Core.Imp.Service.ValvoTix.DataProviders.Tcm2
{
    internal class Tcm2DataProvider : DataProviderBase
    {
        private const string PhysicalTcm2DccmStart = "g_physicalTcm2DccmStart";
        private const string PhysicalTcm2DccmSize = "g_physicalTcm2DccmSize";
        private const string TcmDccmStart = "g_tcmDccmStart";

        public Tcm2DataProvider(ISymbolTableSection symbolTableSection, IVariablesAddressMapper variablesAddressMapper) : base(symbolTableSection, variablesAddressMapper)
        {
        }

        public override uint GetVariableOffset(uint variableAddress)
        {
            ISymbolTableSection symbolTableSection = GetSymbolTableSection();

            // Only the size and target symbols differ from TcmDataProvider. A failed mapping
            // returns 0 rather than an error.
            VariablesAddressMapper.TryMapAddress(symbolTableSection, TcmDccmStart, PhysicalTcm2DccmSize, PhysicalTcm2DccmStart, variableAddress, out uint offset);
            return offset;
        }
    }
}

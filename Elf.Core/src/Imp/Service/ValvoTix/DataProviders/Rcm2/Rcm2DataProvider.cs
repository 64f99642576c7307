/*
 * Offset provider for Rcm2 images. It uses the same g_rcmDccmStart source range as
 * RcmDataProvider, but with Rcm2 size and target symbols.
 */
using Elf.Core.API.Sections.SymbolTable;
using Elf.Core.API.ValvoTix.DataProviders.AddressMapper;
using Elf.Core.Imp.Service.ValvoTix.DataProviders.Base;

namespace Elf.Core.Imp.Service.ValvoTix.DataProviders.Rcm2
{
    internal class Rcm2DataProvider : DataProviderBase
    {
        private const string PhysicalRcm2DccmStart = "g_physicalRcm2DccmStart";
        private const string PhysicalRcm2DccmSize = "g_physicalRcm2DccmSize";
        private const string RcmDccmStart = "g_rcmDccmStart";

        public Rcm2DataProvider(ISymbolTableSection symbolTableSection, IVariablesAddressMapper variablesAddressMapper) : base(symbolTableSection,variablesAddressMapper)
        {
        }

        public override uint GetVariableOffset(uint variableAddress)
        {
            ISymbolTableSection symbolTableSection = GetSymbolTableSection();

            // Only the size and target symbols differ from RcmDataProvider. With the same start,
            // an address can yield a different offset and accepted range under Rcm2.
            VariablesAddressMapper.TryMapAddress(symbolTableSection, RcmDccmStart, PhysicalRcm2DccmSize, PhysicalRcm2DccmStart, variableAddress, out uint offset);
            return offset;
        }
    }
}

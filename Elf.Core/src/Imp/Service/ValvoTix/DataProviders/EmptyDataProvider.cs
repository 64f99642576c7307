/*
 * Provider for images with no known layout. It reports an offset of 0 for every address.
 */
using Elf.Core.API.Sections.SymbolTable;
using Elf.Core.API.ValvoTix.DataProviders.AddressMapper;
using Elf.Core.Imp.Service.ValvoTix.DataProviders.Base;

namespace Elf.Core.Imp.Service.ValvoTix.DataProviders
{
    internal class EmptyDataProvider : DataProviderBase
    {
        public EmptyDataProvider(ISymbolTableSection symbolTableSection, IVariablesAddressMapper variablesAddressMapper) : base(symbolTableSection, variablesAddressMapper)
        {
        }

        /// <summary>
        /// Never touches the symbol table or the mapper, so a null symbol table is harmless here.
        /// </summary>
        public override uint GetVariableOffset(uint variableAddress)
        {
            return 0;
        }
    }
}

/*
 * Shared base for the image-specific providers. It holds the symbol table and the address mapper
 * that each subclass's GetVariableOffset uses to look up its own symbol names.
 */
using Elf.Core.API.Sections.SymbolTable;
using Elf.Core.API.ValvoTix.DataProviders;
using Elf.Core.API.ValvoTix.DataProviders.AddressMapper;

namespace Elf.Core.Imp.Service.ValvoTix.DataProviders.Base
{
    internal abstract class DataProviderBase : IDataProvider
    {
        private readonly ISymbolTableSection _symbolTableSection;

        /// <summary>
        /// Assigned once in the constructor. It is left protected and non-readonly, so subclasses
        /// can reach it directly.
        /// </summary>
        protected IVariablesAddressMapper VariablesAddressMapper;
        public abstract uint GetVariableOffset(uint variableAddress);

        protected DataProviderBase(ISymbolTableSection symbolTableSection, IVariablesAddressMapper variablesAddressMapper)
        {
            _symbolTableSection = symbolTableSection;

            VariablesAddressMapper = variablesAddressMapper;
        }

        protected ISymbolTableSection GetSymbolTableSection()
        {
            return _symbolTableSection;
        }
    }
}

/*
 * Finds the offset that moves a variable address from one memory range into another. Three named
 * symbols from the symbol table define the ranges: a range start, a range size and a target start.
 * The size symbol's Address value is used as the range length.
 */
using Elf.Core.API.Sections.SymbolTable;
using Elf.Core.API.ValvoTix.DataProviders.AddressMapper;

namespace Elf.Core.Imp.Service.ValvoTix.DataProviders.AddressMapper
{
    internal class VariablesAddressMapper : IVariablesAddressMapper
    {
        public bool TryMapAddress(ISymbolTableSection symbolTableSection, string startSymbolName, string sizeSymbolName, string physicalStartSymbolName, uint variableAddress, out uint offset)
        {
            // Set first, so every false return leaves the caller with an offset of 0.
            offset = 0;
            var startSymbol = symbolTableSection.GetVariable(startSymbolName);
            var sizeSymbol = symbolTableSection.GetVariable(sizeSymbolName);

            if (startSymbol == null || sizeSymbol == null)
            {
                return false;
            }

            uint startPhysicalAddress = startSymbol.Address;
            // Example: a start of 0x1000 and a size of 0x100 give 0x10FF. With the check below,
            // addresses 0x1000 through 0x10FE map and 0x10FF does not.
            uint endPhysicalAddress = startPhysicalAddress + sizeSymbol.Address - 1;
            var physicalStartSymbol = symbolTableSection.GetVariable(physicalStartSymbolName);
            if (physicalStartSymbol == null)
            {
                return false;
            }

            uint targetStartVirtualAddress = physicalStartSymbol.Address;

            if (variableAddress < startPhysicalAddress || variableAddress >= endPhysicalAddress)
            {
                return false;
            }

            // The offset depends only on the two start symbols, not on variableAddress. For
            // example, a target of 0x5000 and a start of 0x1000 give 0x4000 for every address in
            // range.
            offset = targetStartVirtualAddress - startPhysicalAddress;

            return true;
        }
    }
}

using Elf.Core.API.Sections.SymbolTable;

namespace Elf.Core.API.ValvoTix.DataProviders.AddressMapper
{
    /// <summary>
    /// The address range arrives as symbol names, while the variable address is already numeric;
    /// offset is valid only when this returns true.
    /// </summary>
    internal interface IVariablesAddressMapper
    {
        bool TryMapAddress(
            ISymbolTableSection symbolTableSection, string startSymbolName, string sizeSymbolName,
            string physicalStartSymbolName, uint variableAddress, out uint offset);
    }
}

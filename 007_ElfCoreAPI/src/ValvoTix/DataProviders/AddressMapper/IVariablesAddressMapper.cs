using Elf.Core.API.Sections.SymbolTable;

namespace Elf.Core.API.ValvoTix.DataProviders.AddressMapper
{
    /// <summary>
    /// The address range arrives as strings, while the variable address is already numeric; offset
    /// is valid only when this returns true.
    /// </summary>
    internal interface IVariablesAddressMapper
    {
        bool TryMapAddress(
            ISymbolTableSection symbolTableSection, string startAddress, string size,
            string physicalStartAddress, uint variableAddress, out uint offset);
    }
}

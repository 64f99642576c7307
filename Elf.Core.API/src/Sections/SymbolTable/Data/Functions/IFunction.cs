/*
 * One function symbol with its address range, size, and source file and line.
 */
namespace Elf.Core.API.Sections.SymbolTable.Data.Functions
{
    public interface IFunction
    {
        string Name { get; }

        uint StartAddress { get; }

        uint EndAddress { get; }

        uint Size { get; }

        string FileName { get; }

        uint Line { get; }
    }
}

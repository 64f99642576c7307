/*
 * One variable symbol with name, address, size, type, and pointer and validity flags. IEquatable
 * lets variables be compared with each other.
 */
using System;

namespace Elf.Core.API.Sections.SymbolTable.Data.Variables
{
    public interface IVariable : IEquatable<IVariable>
    {
        string Name { get; }

        uint Address { get; }

        uint Size { get; }

        string Type { get; }

        bool Pointer { get; }

        bool IsValid { get; }
    }
}

/*
 * Immutable value for a data symbol from an ELFSharp entry. Name, address and size come from the
 * entry, while Type is fixed to "UnKnown", Pointer to false and IsValid to true.
 */
using System;
using ELFSharp.ELF.Sections;

namespace Elf.Core.Imp.Service.Sections.SymbolTable.Data.Variables
{
    internal readonly struct DwarfVariable : API.Sections.SymbolTable.Data.Variables.IVariable, IEquatable<API.Sections.SymbolTable.Data.Variables.IVariable>
    {
        internal DwarfVariable(SymbolEntry<uint> entry)
        {
            Name = entry.Name;
            Address = entry.Value;
            Size = entry.Size;
            Type = "UnKnown";
            Pointer = false;
            IsValid = true;
        }

        #region IElfVariable Members

        public string Name { get; }

        public uint Address { get; }

        public uint Size { get; }

        public string Type { get; }

        public bool Pointer { get; }

        public bool IsValid { get; }

        #endregion

        #region IEquatable Members

        /// <summary>
        /// Compares the address only, in line with GetHashCode, which returns the address itself.
        /// Variables with different names at one address are equal.
        /// </summary>
        public bool Equals(API.Sections.SymbolTable.Data.Variables.IVariable other)
        {
            return Address == other.Address;
        }

        #endregion

        public override int GetHashCode()
        {
            return (int)Address;
        }
    }
}

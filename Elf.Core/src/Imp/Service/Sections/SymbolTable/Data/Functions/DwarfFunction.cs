using System;
using ELFSharp.ELF.Sections;

namespace Elf.Core.Imp.Service.Sections.SymbolTable.Data.Functions
{
    internal readonly struct DwarfFunction : API.Sections.SymbolTable.Data.Functions.IFunction, IEquatable<DwarfFunction>
    {
        /// <summary>
        /// EndAddress is start plus size, so it points one past the last byte, e.g. 0x100 with size
        /// 0x20 gives 0x120.
        /// </summary>
        internal DwarfFunction(SymbolEntry<uint> entry)
        {
            Name = entry.Name;
            StartAddress = entry.Value;
            EndAddress = StartAddress + entry.Size;
            Size = entry.Size;
            FileName = string.Empty;
            Line = 0;
        }

        #region IElfFunction Members

        public string Name { get; }

        public uint StartAddress { get; }

        public uint EndAddress { get; }

        public uint Size { get; }

        public string FileName { get; }

        public uint Line { get; }

        #endregion

        public bool Equals(DwarfFunction function)
        {
            return StartAddress == function.StartAddress && EndAddress == function.EndAddress;
        }

        public override bool Equals(object function)
        {
            if (!(function is DwarfFunction)) return false;

            return Equals((DwarfFunction)function);
        }

        /// <summary>
        /// Mixes both addresses so that equal ranges hash alike. unchecked lets the multiply by 397
        /// wrap instead of throwing when overflow checking is on.
        /// </summary>
        public override int GetHashCode()
        {
            unchecked
            {
                return ((int)StartAddress * 397) ^ (int)EndAddress;
            }
        }


        #region Operators

        public static bool operator ==(DwarfFunction firstFunction, DwarfFunction secondFunction)
        {
            return firstFunction.Equals(secondFunction);
        }

        public static bool operator !=(DwarfFunction firstFunction, DwarfFunction secondFunction)
        {
            return !firstFunction.Equals(secondFunction);
        }

        #endregion
    }
}

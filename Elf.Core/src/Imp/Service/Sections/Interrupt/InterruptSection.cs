/*
 * Wraps the ".vectors" section, matched through the ElfSection attribute, and reports its address
 * range. StartAddress is the load address and EndAddress adds the section size, so EndAddress is
 * one past the last byte.
 */
using Elf.Core.API.Sections;
using Elf.Core.API.Sections.Attributes;
using Elf.Core.API.Sections.Interrupt;
using Elf.Core.Imp.Service.Sections.Base;
using ELFSharp.ELF.Sections;

namespace Elf.Core.Imp.Service.Sections.Interrupt
{
    [ElfSection(".vectors")]
    internal class InterruptSection : BaseGenericSection<ProgBitsSection<uint>>, IInterruptSection
    {
        public InterruptSection(ProgBitsSection<uint> section, string sectionName) : base(section, sectionName)
        {
        }

        #region IElfInterruptSection Members

        public uint StartAddress => Section.LoadAddress;

        public uint EndAddress => StartAddress + Section.Size;

        #endregion
    }
}

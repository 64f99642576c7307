/*
 * Wraps the ".stack" section with EndAddress set to the load address and StartAddress set to load
 * address plus size, so start lies above end. For example, load 0x2000 with size 0x400 gives start
 * 0x2400.
 */
using Elf.Core.API.Sections;
using Elf.Core.API.Sections.Attributes;
using Elf.Core.API.Sections.Stack;
using Elf.Core.Imp.Service.Sections.Base;
using ELFSharp.ELF.Sections;

namespace Elf.Core.Imp.Service.Sections.Stack
{
    [ElfSection(".stack")]
    internal class StackSection : BaseGenericSection<Section<uint>>, IStackSection
    {
        internal StackSection(Section<uint> stackSection, string sectionName) : base(stackSection, sectionName)
        {
        }

        #region IElfStackSection Members

        public uint StartAddress => EndAddress + Section.Size;

        public uint EndAddress => Section.LoadAddress;

        public uint Size => Section.Size;

        #endregion
    }
}

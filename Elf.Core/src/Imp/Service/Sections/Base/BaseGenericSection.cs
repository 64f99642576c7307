/*
 * Common base for section wrappers. It stores the ELFSharp section and its name, and Content calls
 * GetContents on every access rather than keeping a copy. BaseSection fixes the type parameter to
 * plain ISection.
 */
using Elf.Core.API.Sections;
using ELFSharp.ELF.Sections;

namespace Elf.Core.Imp.Service.Sections.Base
{
    internal class BaseGenericSection<TElfSection> : IElfSection where TElfSection : class, ISection
    {
        protected readonly TElfSection Section;

        protected BaseGenericSection(TElfSection section, string sectionName)
        {
            Section = section;
            Name = sectionName;
        }

        #region IElfSection Members

        public string Name { get; }

        public byte[] Content => Section.GetContents();

        #endregion
    }

    internal class BaseSection : BaseGenericSection<ISection>
    {
        protected BaseSection(ISection section, string sectionName) : base(section, sectionName)
        {
        }
    }
}

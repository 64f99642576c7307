/*
 * Reads "TRACE_STR_SECTION" as a run of NUL-separated ASCII strings and gives each one the load
 * address plus a running 4-byte-aligned offset. Entries come from a lazy iterator that
 * StringEntries stores on first use.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Elf.Core.API;
using Elf.Core.API.Sections;
using Elf.Core.API.Sections.Attributes;
using Elf.Core.API.Sections.Strings;
using Elf.Core.API.Sections.Strings.Data;
using Elf.Core.Imp.Service.Sections.Base;
using Elf.Core.Imp.Service.Sections.Strings.Data;
using ELFSharp.ELF.Sections;

namespace Elf.Core.Imp.Service.Sections.Strings
{
    [ElfSection("TRACE_STR_SECTION")]
    internal class StringsSection : BaseGenericSection<ProgBitsSection<uint>>, IStringsSection
    {
        private IEnumerable<IStringEntry> m_StringEntries;

        public StringsSection(ProgBitsSection<uint> section, string sectionName) : base(section, sectionName)
        {
        }

        #region IStringsSection Members

        public uint LoadAddress => Section.LoadAddress;

        /// <summary>
        /// The stored value is the unevaluated iterator, not a list, so every enumeration decodes
        /// Content again.
        /// </summary>
        public IEnumerable<IStringEntry> StringEntries => m_StringEntries ?? (m_StringEntries = GetAllStringEntries());

        #endregion

        private IEnumerable<IStringEntry> GetAllStringEntries()
        {
            var splitContent = Encoding.ASCII.GetString(Content).Split(new[] { '\0' }, StringSplitOptions.RemoveEmptyEntries);

            uint address = 0;
            foreach (var entry in splitContent)
            {
                yield return new StringEntry
                {
                    Address = LoadAddress + address,
                    Data = entry
                };

                // Skips the string plus padding up to the next multiple of 4. Length 5 adds 8, and
                // length 4 also adds 8, since an exact multiple still gets 4 more bytes.
                address += (uint)(entry.Length + (4 - (entry.Length % 4)));
            }
        }
    }
}

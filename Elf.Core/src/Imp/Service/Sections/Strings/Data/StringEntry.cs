/*
 * One decoded string plus the address assigned to it, both set only within the assembly.
 */
using Elf.Core.API.Sections.Strings.Data;

namespace Elf.Core.Imp.Service.Sections.Strings.Data
{
    internal class StringEntry : IStringEntry
    {
        #region IStringEntry Members

        public uint Address { get; internal set; }

        public string Data { get; internal set; }

        #endregion
    }
}

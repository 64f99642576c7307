/*
 * A strings section exposing its load address and its individual string entries.
 */
using System.Collections.Generic;
using Elf.Core.API.Sections.Strings.Data;

namespace Elf.Core.API.Sections.Strings
{
    public interface IStringsSection : IElfSection
    {
        uint LoadAddress { get; }

        IEnumerable<IStringEntry> StringEntries { get; }
    }
}

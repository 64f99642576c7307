/*
 * Turns a strings section's entries into YAML text by mapping each entry's address to its text
 * with trailing newlines removed. One overload emits that map as it is, and the other nests it
 * under a key the caller supplies.
 */
using System.Collections.Generic;
using System.Linq;
using Elf.Core.API.Sections.Strings;
using YamlDotNet.Serialization;

namespace Elf.Core.Extensions.Sections.Strings
{
    public static class StringsSectionExtensions
    {
        public static string ToYamlString(this IStringsSection stringsSection)
        {
            // ToDictionary throws if two entries share an address. TrimEnd strips every trailing
            // newline, so "ok\n\n" becomes "ok".
            var translationsDictionary = stringsSection
                .StringEntries
                .ToDictionary(s => s.Address, s => s.Data.TrimEnd('\n'));

            var serializer = new SerializerBuilder()
                .Build();

            return serializer.Serialize(translationsDictionary);
        }

        public static string ToYamlString(this IStringsSection stringsSection, string name)
        {
            var translationsDictionary = stringsSection
                .StringEntries
                .ToDictionary(s => s.Address, s => s.Data.TrimEnd('\n'));

            var serializer = new SerializerBuilder()
                .Build();


            // The wrapper makes name the single top-level YAML key, with the address map nested
            // beneath it.
            var translationWithNameDictionary = new Dictionary<string, Dictionary<uint, string>>()
            {
                {name, translationsDictionary}
            };

            return serializer.Serialize(translationWithNameDictionary);
        }
    }
}

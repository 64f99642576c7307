/*
 * Tags a class with section names. AllowMultiple lets one class carry several names, each read
 * back through Name.
 */
using System;

namespace Elf.Core.API.Sections.Attributes
{
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    internal class ElfSectionAttribute : Attribute
    {
        public string Name { get; }

        public ElfSectionAttribute(string name)
        {
            Name = name;
        }
    }
}

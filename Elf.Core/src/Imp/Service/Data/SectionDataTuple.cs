/*
 * Pairs a section implementation type with the interfaces it implements, read once at
 * construction, and keeps a settable Instance slot for the section object.
 */
using System;
using System.Collections.Generic;
using Elf.Core.API.Sections;

namespace Elf.Core.Imp.Service.Data
{
    internal sealed class SectionDataTuple
    {
        internal SectionDataTuple(Type type)
        {
            ImplementingType = type;
            InterfacesTypes = type.GetInterfaces();
        }

        internal Type ImplementingType { get; }

        internal IEnumerable<Type> InterfacesTypes { get; }

        internal IElfSection Instance { get; set; }
    }
}

/*
 * Contract for reading an ELF file: typed section lookup and address info, released through
 * Dispose.
 */
using System;
using Elf.Core.API.Info;
using Elf.Core.API.Sections;

namespace Elf.Core.API.Service
{
    public interface IElfService : IDisposable
    {
        TElfSection GetElfSection<TElfSection>() where TElfSection : class, IElfSection;

        IElfDataInfo GetElfDataInfo();
    }
}

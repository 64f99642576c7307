/*
 * Extends the ELF service with detection of the image kind and a data provider picked per kind.
 */
using Elf.Core.API.ElfImage;
using Elf.Core.API.ValvoTix.DataProviders;

namespace Elf.Core.API.Service
{
    public interface IValvoTixElfService : IElfService
    {
        ElfImageType GetCurrentImageType();
        IDataProvider GetDataProvider(ElfImageType elfImageType);
    }
}

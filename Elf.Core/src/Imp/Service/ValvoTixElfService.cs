/*
 * Extends the ELF service with image-type detection and provider creation. Both are driven by the
 * symbol table section, which the base class creates on first request and caches.
 */
using Elf.Core.API.ElfImage;
using Elf.Core.API.Sections.SymbolTable;
using Elf.Core.API.Service;
using Elf.Core.API.ValvoTix.DataProviders;
using Elf.Core.Imp.Service.ElfImage;
using Elf.Core.Imp.Service.ValvoTix.DataProviders.DataProvidersFactory;

namespace Elf.Core.Imp.Service
{
    internal class ValvoTixElfService : ElfService, IValvoTixElfService
    {
        private readonly ElfImageDetector _imageDetector;

        internal ValvoTixElfService(string elfFilePath)
            : base(elfFilePath)
        {
            _imageDetector = new ElfImageDetector();
        }

        public ElfImageType GetCurrentImageType()
        {
            // This returns null when the image has no symbol table. The call throws
            // ObjectDisposedException after Dispose.
            ISymbolTableSection symbolTableSection = GetElfSection<ISymbolTableSection>();
            return _imageDetector.GetCurrentImageType(symbolTableSection);
        }

        public IDataProvider GetDataProvider(ElfImageType elfImageType)
        {
            ISymbolTableSection symbolTableSection = GetElfSection<ISymbolTableSection>();

            // The symbol table is passed on as is, even when null. Each call builds a new provider
            // and mapper; neither is cached.
            return DataProvidersFactory.CreateDataProvider(elfImageType, symbolTableSection, new Imp.Service.ValvoTix.DataProviders.AddressMapper.VariablesAddressMapper());
        }
    }
}

/*
 * Chooses the data provider class for an image type. Every provider receives the same symbol table
 * and address mapper, so a provider differs only in which symbol names it passes to the mapper.
 */
using Elf.Core.API.ElfImage;
using Elf.Core.API.Sections.SymbolTable;
using Elf.Core.API.ValvoTix.DataProviders;
using Elf.Core.API.ValvoTix.DataProviders.AddressMapper;
using Elf.Core.Imp.Service.ValvoTix.DataProviders.Lmac1;
using Elf.Core.Imp.Service.ValvoTix.DataProviders.Lmac2;
using Elf.Core.Imp.Service.ValvoTix.DataProviders.Rcm;
using Elf.Core.Imp.Service.ValvoTix.DataProviders.Rcm2;
using Elf.Core.Imp.Service.ValvoTix.DataProviders.Tcm;
using Elf.Core.Imp.Service.ValvoTix.DataProviders.Tcm2;

namespace Elf.Core.Imp.Service.ValvoTix.DataProviders.DataProvidersFactory
{
    internal static class DataProvidersFactory
    {
        /// <summary>
        /// Maps each image type to the provider that holds its symbol names. NotDefined and any unlisted
        /// value get EmptyDataProvider, which always returns an offset of 0.
        /// </summary>
        public static IDataProvider CreateDataProvider(ElfImageType imageType, ISymbolTableSection symbolTableSection, IVariablesAddressMapper variablesAddressMapper)
        {
            // The Lmac case builds Lmac1DataProvider. Each of the other named image types gets the
            // provider of the matching name.
            switch (imageType)
            {
                case ElfImageType.Lmac:
                    return new Lmac1DataProvider(symbolTableSection, variablesAddressMapper);
                case ElfImageType.Lmac2:
                    return new Lmac2DataProvider(symbolTableSection, variablesAddressMapper);
                case ElfImageType.Tcm:
                    return new TcmDataProvider(symbolTableSection, variablesAddressMapper);
                case ElfImageType.Tcm2:
                    return new Tcm2DataProvider(symbolTableSection, variablesAddressMapper);
                case ElfImageType.Rcm:
                    return new RcmDataProvider(symbolTableSection, variablesAddressMapper);
                case ElfImageType.Rcm2:
                    return new Rcm2DataProvider(symbolTableSection, variablesAddressMapper);
                // NotDefined is what the image type detector can report for an image without a
                // symbol table. It is therefore the case most likely to arrive with a null
                // symbolTableSection, which EmptyDataProvider never reads.
                case ElfImageType.NotDefined:
                default:
                    return new EmptyDataProvider(symbolTableSection, variablesAddressMapper);
            }
        }
    }
}

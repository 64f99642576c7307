/*
 * Hands out an ElfService for an ELF file path. The constructor is internal, so outside the
 * assembly callers reach the factory only through the static CreateNew, and each GetElfService
 * call builds a new service.
 */
using Elf.Core.API.Service;
using Elf.Core.Imp.Service;

namespace Elf.Core.API.Factory
{
    public class ElfServiceFactory : IElfServiceFactory
    {
        internal ElfServiceFactory()
        {
        }

        public static IElfServiceFactory CreateNew()
        {
            return new ElfServiceFactory();
        }

        #region IElfServiceFactory Members

        public IElfService GetElfService(string elfFilePath)
        {
            return new ElfService(elfFilePath);
        }

        #endregion
    }

    public interface IElfServiceFactory
    {
        IElfService GetElfService(string elfFilePath);
    }
}

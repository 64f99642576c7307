/*
 * Builds ValvoTixElfService objects through the IValvoTixElfServiceFactory interface. Outside the
 * assembly the factory is reachable only via the static CreateNew, and every GetValvoTixElfService
 * call creates a new service for the given path.
 */
using Elf.Core.API.Service;
using Elf.Core.Imp.Service;

namespace Elf.Core.API.Factory
{
    public class ValvoTixElfServiceFactory : IValvoTixElfServiceFactory
    {
        internal ValvoTixElfServiceFactory()
        {
        }

        public static IValvoTixElfServiceFactory CreateNew()
        {
            return new ValvoTixElfServiceFactory();
        }

        #region IValvoTixElfServiceFactory Members

        public IValvoTixElfService GetValvoTixElfService(string elfFilePath)
        {
            return new ValvoTixElfService(elfFilePath);
        }

        #endregion
    }

    public interface IValvoTixElfServiceFactory
    {
        IValvoTixElfService GetValvoTixElfService(string elfFilePath);
    }
}

using System.Collections.Generic;
using Etw.Core.Api.Buffer;

namespace Etw.Core.Api.BT.DataProvider.Factory
{
    /// <summary>
    /// Provides API for ETW data provider factory interface.
    /// </summary>
    public interface IEtwProviderFactory
    {
        /// <summary>
        /// Get instance to the ETW data provider.
        /// </summary>
        /// <param name="buffers">List of buffers to work on.</param>
        /// <returns>Instance to data provider</returns>
        IEtwDataProvider GetEtwDataProviderVersionFour(IEnumerable<IEtwBuffer> buffers);
    }
}

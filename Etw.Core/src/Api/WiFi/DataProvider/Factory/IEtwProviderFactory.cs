/*
 * Builds an event data provider over a set of trace buffers.
 */
using System.Collections.Generic;
using Etw.Core.Api.Buffer;

namespace Etw.Core.Api.WiFi.DataProvider.Factory
{
    /// <summary>
    /// There is one separate method for each of versions four, five and six, and all three return
    /// the same IEtwDataProvider interface.
    /// </summary>
    public interface IEtwProviderFactory
    {
        IEtwDataProvider GetEtwDataProviderVersionFour(
            IEnumerable<IEtwBuffer> buffers);

        IEtwDataProvider GetEtwDataProviderVersionFive(
            IEnumerable<IEtwBuffer> buffers);

        IEtwDataProvider GetEtwDataProviderVersionSix(
            IEnumerable<IEtwBuffer> buffers);
    }
}

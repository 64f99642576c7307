using System;
using System.Collections.Generic;
using Etw.Core.Api.Buffer;

namespace Etw.Core.Api.DataCollector.EtlFile
{
    /// <summary>
    /// Provides an API to etl file collector.
    /// </summary>
    public interface IEtlFileCollector
    {
        /// <summary>
        /// Gather the data from etl file.
        /// </summary>
        /// <param name="dataFilePath">The path to the etl file.</param>
        /// <param name="supportedId">Id of specific data e.g BT_DEBUG_EVENTS</param>
        /// <returns>
        /// Colleciton of buffers where 
        /// the first buffer contains all headers info, and one contains the actual data </returns>
        IEnumerable<IEtwBuffer> GatherBuffer(string dataFilePath, Guid supportedId);
    }
}

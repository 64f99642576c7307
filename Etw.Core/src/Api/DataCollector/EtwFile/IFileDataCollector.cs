using System;
using System.Collections.Generic;
using Etw.Core.Api.DataCollector.Generic.Configuration;

namespace Etw.Core.Api.DataCollector.EtwFile
{
    /// <summary>
    /// provides API for etw file data collector.
    /// </summary>
    public interface IFileDataCollector : IDisposable
    {
        /// <summary>
        /// Start collection ETW events.
        /// </summary>
        void StartCollecting();

        /// <summary>
        /// Stop collection ETW events.
        /// </summary>
        /// <returns>Collection of etl files</returns>
        IEnumerable<string> StopCollecting();
    }
}

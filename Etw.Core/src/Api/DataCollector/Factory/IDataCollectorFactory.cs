using Etw.Core.Api.DataCollector.EtlFile;
using Etw.Core.Api.DataCollector.EtwFile;
using Etw.Core.Api.DataCollector.Generic.Configuration;
using Etw.Core.Api.DataCollector.RealTime;

namespace Etw.Core.Api.DataCollector.Factory
{
    /// <summary>
    /// Provides API to data collector factory.
    /// </summary>
    public interface IDataCollectorFactory
    {
        /// <summary>
        /// Get etl file collector instance.
        /// </summary>
        /// <param name="etlFileData"></param>
        /// <returns>Instance to etl file collector</returns>
        IEtlFileCollector GetEtlFileCollector(EtlFileData etlFileData = null);

        /// <summary>
        /// Get ETW file collector instance.
        /// </summary>
        /// <param name="fileDataConfiguration"></param>
        /// <returns>Instance to Etw file collector</returns>
        IFileDataCollector GetEtlFileCollector(FileDataConfiguration fileDataConfiguration);

        /// <summary>
        /// Get real time collector instance.
        /// </summary>
        /// <param name="realTimeDataConfiguration"></param>
        /// <returns>Instance to real time collector</returns>
        IRealTimeDataCollector GetRealTimeDataCollector(RealTimeDataConfiguration realTimeDataConfiguration);
    }
}

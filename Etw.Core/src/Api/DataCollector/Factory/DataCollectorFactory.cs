using System.Linq;
using Etw.Core.Api.DataCollector.EtlFile;
using Etw.Core.Api.DataCollector.EtwFile;
using Etw.Core.Api.DataCollector.Generic.Configuration;
using Etw.Core.Api.DataCollector.RealTime;
using Etw.Core.DataCollector.EtlFile.Dynamic;
using Etw.Core.DataCollector.EtlFile.Static;
using Etw.Core.DataCollector.EtwApiImp.EtwFile;
using Etw.Core.DataCollector.EtwApiImp.RealTime;

namespace Etw.Core.Api.DataCollector.Factory
{
    /// <summary>
    /// Implementation of IDataCollectorFactory.
    /// </summary>
    public class DataCollectorFactory : IDataCollectorFactory
    {
        /// <summary>
        /// Built once in the static constructor. CreateNew always returns this same instance, while
        /// each Get method returns a new collector.
        /// </summary>
        private static readonly IDataCollectorFactory DataCollectorFactoryInstance;

        /// <summary>
        /// Singleton ctor.
        /// </summary>
        static DataCollectorFactory()
        {
            DataCollectorFactoryInstance = new DataCollectorFactory();
        }

        /// <summary>
        /// Singleton factory to new instance
        /// </summary>
        /// <returns>The single instance of <see cref="IDataCollectorFactory"/> .</returns>
        public static IDataCollectorFactory CreateNew()
        {
            return DataCollectorFactoryInstance;
        }

        /// <summary>
        /// Singleton ctor.
        /// </summary>
        internal DataCollectorFactory()
        {

        }

        /// <summary>
        /// Get instance to the etl file collector.
        /// </summary>
        /// <param name="etlFileData">Optional etl file data, a manifest file path selects the dynamic collector.</param>
        /// <returns>The instance to collector</returns>
        public IEtlFileCollector GetEtlFileCollector(EtlFileData etlFileData = null)
        {
            // A null etlFileData or an empty manifest path selects the static collector. Only a
            // non-empty path selects the dynamic one, which receives the whole etlFileData.
            if (!string.IsNullOrEmpty(etlFileData?.ManifestFilePath))
            {
                return new EtlDynamicFileCollector(etlFileData);
            }

            return new EtlStaticFileCollector();
        }

        /// <summary>
        /// Get instance to the etw file collector.
        /// </summary>
        /// <param name="fileDataConfiguration"></param>
        /// <returns>Instance to the collector</returns>
        public IFileDataCollector GetEtlFileCollector(FileDataConfiguration fileDataConfiguration)
        {
            // The configuration is passed on as given, with no checks at this point.
            return new FileDataCollector(fileDataConfiguration);
        }

        /// <summary>
        /// Get instance to the real time collector.
        /// </summary>
        /// <param name="realTimeDataConfiguration"></param>
        /// <returns>Instance to collector</returns>
        public IRealTimeDataCollector GetRealTimeDataCollector(RealTimeDataConfiguration realTimeDataConfiguration)
        {
            // Validate config only for real time collector
            if (realTimeDataConfiguration == null)
            {
                // A null configuration or a null provider list throws NullReferenceException, and
                // an empty list throws ArgumentException. The provider entries themselves are not
                // checked.
                throw new System.NullReferenceException($"{nameof(realTimeDataConfiguration)} can't be null.");
            }

            if (realTimeDataConfiguration.ProvidersConfiguration == null)
            {
                throw new System.NullReferenceException($"{nameof(realTimeDataConfiguration.ProvidersConfiguration)} can't be null.");
            }

            if (!realTimeDataConfiguration.ProvidersConfiguration.Any())
            {
                throw new System.ArgumentException($"{nameof(realTimeDataConfiguration.ProvidersConfiguration)} is empty.");
            }

            // return instance to collector
            return new RealTimeDataCollector(realTimeDataConfiguration);
        }
    }
}

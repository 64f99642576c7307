/*
 * Reads an ETL log once, turns each event it contains into a batch of formatter contexts dated by
 * the event's system time, and caches the list until disposal. Events come from a buffer gathered
 * by the collector and queried through the version six data provider. Each event's generic infos
 * then go to the converter together with an output folder derived from the log name, the event
 * reason and the time. The instance lock serializes building with Dispose, and after Dispose the
 * next call reads the log again.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Etw.Core.Api.DataCollector.EtlFile;
using Etw.Core.Api.DataCollector.Factory;
using Etw.Core.Api.WiFi.DataConverter;
using Etw.Core.Api.WiFi.DataProvider.Factory;
using Logger.Core.Log;
using Types.Extensions.String;
using Evdaren.Data.Formatter.Context;

namespace Dorvadex.DebugData.Parser.Core.Imp.Parsers.File.WiFi.Container.Etw
{
    internal class WiFiFwEtwFileDataContainer : IWiFiFwDataContainer, IDisposable
    {
        /// <summary>
        /// Day-first, unlike the dump container's pattern; used only to build folder names.
        /// </summary>
        private const string DateFormat = @"dd-MM-yyyy_HH-mm-ss-fff";
        private static readonly Guid WiFiFwProviderGuid = Guid.Parse("1F243412-D185-4C47-8B2E-805F9B0833F3");

        private List<Tuple<DateTime, IEnumerable<YoyoFileFormatterContext>>> m_FileFormatterContexts;
        private readonly FileInfo m_EtwFileInfo;
        private readonly IDataCollectorFactory m_CollectorFactory;
        private readonly IEtwProviderFactory m_EtwProviderFactory;
        private readonly IGenericInfosToTextContextConverter m_GenericInfosToTextContextConverter;

        internal WiFiFwEtwFileDataContainer(FileInfo etwFileInfo, IDataCollectorFactory collectorFactory,
            IEtwProviderFactory etwProviderFactory, IGenericInfosToTextContextConverter genericInfosToTextContextConverter)
        {
            m_EtwFileInfo = etwFileInfo;
            m_CollectorFactory = collectorFactory;
            m_EtwProviderFactory = etwProviderFactory;
            m_GenericInfosToTextContextConverter = genericInfosToTextContextConverter;
        }

        /// <summary>
        /// Gather buffer of ETL log, convert events to GenericInfo and
        /// prepared Yoyo context formatter.
        /// </summary>
        /// <returns>Returns enumerable object of YoyoFileFormatterContext</returns>
        public IEnumerable<Tuple<DateTime, IEnumerable<YoyoFileFormatterContext>>> GetAllDumpDatas()
        {
            lock (this)
            {
                // Is converting already done
                if (m_FileFormatterContexts != null)
                {
                    return m_FileFormatterContexts;
                }
                
                m_FileFormatterContexts = new List<Tuple<DateTime, IEnumerable<YoyoFileFormatterContext>>>();

                // The cast to EtlFileData only selects that overload of GetEtlFileCollector,
                // passing no file data.
                var fileCollector = m_CollectorFactory.GetEtlFileCollector((EtlFileData)null);

                // Query buffer from log file
                var buffer = fileCollector.GatherBuffer(m_EtwFileInfo.FullName.AlignFilePathToLongPath(), WiFiFwProviderGuid);

                try
                {
                    // Query data from buffer
                    var queryData = m_EtwProviderFactory.GetEtwDataProviderVersionSix(buffer);
                    foreach (var eventGenericInfo in queryData.GetAllEvents())
                    {
                        // Flattens every group of generic infos for the event; the query is
                        // deferred and is enumerated again by the reason lookup and by the
                        // converter.
                        var genericInfos = eventGenericInfo.Value.Values.SelectMany(i => i);
                        
                        // Takes the first positive EventReason, or 0 when none is positive.
                        var eventReason = genericInfos.Where(info => info.EventReason > 0)
                                                      .Select(info => info.EventReason).FirstOrDefault();
                        var systemTime = eventGenericInfo.Key.SystemDateTime;
                        // For logs\trace.etl with reason 5, the folder is logs\trace_5_ followed
                        // by the time in DateFormat.
                        var directoryBasePath = Path.Combine(Path.GetDirectoryName(m_EtwFileInfo.FullName),
                                                             $"{Path.GetFileNameWithoutExtension(m_EtwFileInfo.FullName)}_{eventReason}_{systemTime.ToString(DateFormat)}");
                        // Convert to Yoyo context format
                        var yoyoFileFormatterContexts = m_GenericInfosToTextContextConverter
                            .ConvertGenericInfoToTextContext(directoryBasePath, genericInfos);

                        m_FileFormatterContexts.Add(Tuple.Create(systemTime, yoyoFileFormatterContexts));

                    }
                }
                catch (Exception exception)
                {
                    // Log exception
                    InternalLog.LogError(exception.ToString());
                }

                return m_FileFormatterContexts;
            }
        }

        public void Dispose()
        {
            lock (this)
            {
                if (m_FileFormatterContexts == null)
                {
                    return;
                }

                m_FileFormatterContexts.Clear();
                m_FileFormatterContexts = null;
            }
        }
    }
}

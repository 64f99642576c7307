/*
 * Hands out one data container per full file path, creating it on first request according to the
 * file extension and reusing it afterwards. An .etl file gets an ETW container and a .dump file a
 * dump container, each built with fresh factories. Disposing the provider disposes every cached
 * container and empties the map.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using Etw.Core.Api.DataCollector.Factory;
using Etw.Core.Api.WiFi.DataConverter;
using Etw.Core.Api.WiFi.DataProvider.Factory;
using Dorvadex.DebugData.Parser.Core.Imp.Parsers.File.WiFi.Container.Dump;
using Dorvadex.DebugData.Parser.Core.Imp.Parsers.File.WiFi.Container.Etw;
using Evdaren.Data.ImageParser.Parser;
using Evdaren.Data.ImageParser.YoyoImageDetector;

namespace Dorvadex.DebugData.Parser.Core.Imp.Parsers.File.WiFi.Container.Provider
{
    internal class WiFiFwDataContainerProvider : IWiFiFwDataContainerProvider, IDisposable
    {
        private readonly ConcurrentDictionary<string, IWiFiFwDataContainer> m_WiFiFwDataContainersMap;

        /// <summary>
        /// Returns a new provider on every call, so separate providers share no cached containers.
        /// </summary>
        internal static IWiFiFwDataContainerProvider CreateNew()
        {
            return new WiFiFwDataContainerProvider();
        }

        internal WiFiFwDataContainerProvider()
        {
            m_WiFiFwDataContainersMap = new ConcurrentDictionary<string, IWiFiFwDataContainer>();
        }

        public IWiFiFwDataContainer GetWiFiFwDataContainer(FileInfo fileInfo)
        {
            if (m_WiFiFwDataContainersMap.ContainsKey(fileInfo.FullName))
            {
                return m_WiFiFwDataContainersMap[fileInfo.FullName];
            }
            IWiFiFwDataContainer wiFiFwDataContainer = null;
            // The comparison is exact and case-sensitive, so .ETL or .Dump yields null; null
            // results are not cached, so such files are checked again on each call.
            if (fileInfo.Extension == ".etl")
            {
                wiFiFwDataContainer = new WiFiFwEtwFileDataContainer(fileInfo, DataCollectorFactory.CreateNew(), 
                    EtwDataProviderFactory.CreateNew(), GenericInfosToTextContextConverter.CreateNew());
            }
            else if (fileInfo.Extension == ".dump")
            {
                wiFiFwDataContainer = new WiFiDumpFileDataContainer(fileInfo, YoyoImageParser.CreateNew(),
                    YoyoDumpImageDetector.CreateNew());
            }

            // Save data under O(1) for future usages
            return wiFiFwDataContainer == null ? null : m_WiFiFwDataContainersMap[fileInfo.FullName] = wiFiFwDataContainer;
        }

        public void Dispose()
        {
            foreach (var wiFiFwDataContainer in m_WiFiFwDataContainersMap)
            {
                // The empty using block only calls Dispose on each container.
                using (wiFiFwDataContainer.Value)
                {
                }
            }
            m_WiFiFwDataContainersMap.Clear();
        }
    }
}

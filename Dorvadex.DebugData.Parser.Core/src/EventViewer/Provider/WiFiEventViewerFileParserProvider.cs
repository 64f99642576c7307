/*
 * Keeps one process-wide provider, created in the static constructor, that hands out event viewer
 * parsers so that each file path is claimed by at most one parser. A request naming any already
 * claimed path gets null; otherwise one parser is built for the whole set and every path is
 * recorded against it. The instance lock serializes all requests.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using EventViewer.Core.API.Factory;

namespace Dorvadex.DebugData.Parser.Core.Imp.Parsers.File.WiFi.EventViewer.Provider
{
    internal class WiFiEventViewerFileParserProvider : IWiFiEventViewerFileParserProvider
    {
        private static readonly IWiFiEventViewerFileParserProvider WiFiEventViewerFileParserProviderInstance;

        static WiFiEventViewerFileParserProvider()
        {
            WiFiEventViewerFileParserProviderInstance = new WiFiEventViewerFileParserProvider(EventViewerFactory.CreateNew());
        }

        internal WiFiEventViewerFileParserProvider(IEventViewerFactory eventViewerFactory)
        {
            m_EventViewerFactory = eventViewerFactory;
            m_EventViewerFileParsersMap = new Dictionary<string, IWiFiEventViewerFileParser>();
        }

        internal static IWiFiEventViewerFileParserProvider CreateNew()
        {
            return WiFiEventViewerFileParserProviderInstance;
        }

        public IWiFiEventViewerFileParser GetWiFiEventViewerFileParser(IEnumerable<FileInfo> fileInfos)
        {
            lock (this)
            {
                // Claims are never removed, so a path can be served only once while the process
                // runs. fileInfos is enumerated here and again below, so a lazy sequence is
                // evaluated more than once.
                if (fileInfos.Any(fileInfo => m_EventViewerFileParsersMap.ContainsKey(fileInfo.FullName)))
                {
                    return null;
                }
                // An empty set passes the check and gets a parser with no paths registered.
                var wifiEventViewerFileParser = new WiFiEventViewerFileParser(m_EventViewerFactory.GetWiFiEventViewerService(), fileInfos);
                foreach (var fileInfo in fileInfos)
                {
                    // Skips a path that appears twice in the same request.
                    if (! m_EventViewerFileParsersMap.ContainsKey(fileInfo.FullName))
                    {
                        m_EventViewerFileParsersMap[fileInfo.FullName] = wifiEventViewerFileParser;
                    }
                }
                return wifiEventViewerFileParser;
            }
        }

        private readonly IEventViewerFactory m_EventViewerFactory;
        private readonly Dictionary<string, IWiFiEventViewerFileParser> m_EventViewerFileParsersMap;
    }
}

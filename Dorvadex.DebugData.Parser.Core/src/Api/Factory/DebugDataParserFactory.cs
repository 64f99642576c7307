using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using Dorvadex.DebugData.Parser.Core.Api.Context;
using Dorvadex.DebugData.Parser.Core.Api.Parsers.Directory.Data;
using Dorvadex.DebugData.Parser.Core.Imp.Context;
using Dorvadex.DebugData.Parser.Core.Imp.Parsers.Directory;
using Dorvadex.DebugData.Parser.Core.Imp.Parsers.File.Data;
using Dorvadex.DebugData.Parser.Core.Imp.Parsers.File.WiFi.Container;
using Dorvadex.DebugData.Parser.Core.Imp.Parsers.File.WiFi.Container.Filtered;
using Dorvadex.DebugData.Parser.Core.Imp.Parsers.File.WiFi.Container.Provider;
using Dorvadex.DebugData.Parser.Core.Imp.Parsers.File.WiFi.EventViewer;
using Dorvadex.DebugData.Parser.Core.Imp.Parsers.File.WiFi.EventViewer.Provider;
using Evdaren.Data.Software;
using Logger.Core.Log;
using ValvoTix.TraceParser.Net.Api.Factory;
using ValvoTix.TraceParser.Net.Imp.Factory;

namespace Dorvadex.DebugData.Parser.Core.Api.Factory
{
    /// <summary>
    /// Splits a debug-data folder into parser contexts: one per firmware dump (of a .dump file or
    /// an event of an .etl file), named by the dump's time, so that the same dump in two folders is
    /// one context; one for the folder's event-viewer files, unless an earlier context took them;
    /// and, with top firmware data, one for its top trace files; these two are named by their
    /// contents. The containers of the files are kept, so a file is read once.
    /// </summary>
    public class DebugDataParserFactory : IDebugDataParserFactory
    {
        private readonly IWiFiFwDataContainerProvider m_WiFiFwDataContainerProvider;
        private readonly IWiFiEventViewerFileParserProvider m_WiFiEventViewerFileParserProvider;
        private readonly ITraceParserServiceFactory m_TraceParserServiceFactory;

        public DebugDataParserFactory() : this(WiFiFwDataContainerProvider.CreateNew(),
            WiFiEventViewerFileParserProvider.CreateNew(), TraceParserServiceFactory.CreateNew())
        {
        }

        /// <summary>
        /// Lets the providers and the trace service factory be passed in instead of the defaults.
        /// </summary>
        internal DebugDataParserFactory(IWiFiFwDataContainerProvider wiFiFwDataContainerProvider,
            IWiFiEventViewerFileParserProvider wiFiEventViewerFileParserProvider, ITraceParserServiceFactory traceParserServiceFactory)
        {
            m_WiFiFwDataContainerProvider = wiFiFwDataContainerProvider;
            m_WiFiEventViewerFileParserProvider = wiFiEventViewerFileParserProvider;
            m_TraceParserServiceFactory = traceParserServiceFactory;
        }

        /// <summary>
        /// Throws when the folder holds no file that one of the parsers takes.
        /// </summary>
        public IEnumerable<IDebugDataParserContext> GetDebugDataDirectoryContexts(DirectoryParsingData directoryParsingData)
        {
            var directoryInfo = directoryParsingData.DataDirectoryInfo;
            var files = directoryInfo.GetFiles();
            var fwDataFiles = files.Where(file => DataDirectoryParser.FwDataFileExt.Contains(file.Extension)).ToList();
            // The event-viewer extensions are held with a leading "*", so the file's extension is
            // matched in that form.
            var eventViewerFiles = files.Where(file => WiFiEventViewerFileParser.EventViewerFileExt.Contains("*" + file.Extension)).ToList();
            // Top trace files count only when there is top firmware data; otherwise they get no
            // context and do not prevent the throw below.
            var topTraceFiles = directoryParsingData.TopFwParsingData == null
                ? new List<FileInfo>()
                : files.Where(file => file.Extension == DataDirectoryParser.TopTraceFileExt).ToList();

            // Throws only when all three lists are empty.
            if (!fwDataFiles.Any() && !eventViewerFiles.Any() && !topTraceFiles.Any())
            {
                throw new FileNotFoundException($"{directoryInfo.FullName} holds no debug data file to parse.");
            }

            var contexts = new List<IDebugDataParserContext>();
            foreach (var fwDataFile in fwDataFiles)
            {
                try
                {
                    var dumpDatas = m_WiFiFwDataContainerProvider.GetWiFiFwDataContainer(fwDataFile).GetAllDumpDatas();
                    // Dumps of one file that share a time become one context, named by that time's
                    // ticks, so the same dump in another folder gets the same identifier.
                    foreach (var dumpDatasOfTime in dumpDatas.GroupBy(dumpData => dumpData.Item1))
                    {
                        var filteredDataContainerProvider = new WiFiFwFilteredDataContainerProvider(fwDataFile,
                            new WiFiFwFilteredFileDataContainer(dumpDatasOfTime));
                        contexts.Add(new DebugDataParserContext(dumpDatasOfTime.Key.Ticks,
                            new DataDirectoryParser(directoryInfo, filteredDataContainerProvider, null, null, null)));
                    }
                }
                catch (Exception ex)
                {
                    InternalLog.LogError(ex.ToString());
                    contexts.Add(new DebugDataParserContext(ContentIdentifier(new[] { fwDataFile }), new DataDirectoryParser(directoryInfo,
                        new FileParsingResult { HasPassed = false, Message = $"Failed to read {fwDataFile.FullName}: {ex.Message}" })));
                }
            }

            // No context is added when the provider gives no parser for these files.
            var wiFiEventViewerFileParser = eventViewerFiles.Any()
                ? m_WiFiEventViewerFileParserProvider.GetWiFiEventViewerFileParser(eventViewerFiles)
                : null;
            if (wiFiEventViewerFileParser != null)
            {
                contexts.Add(new DebugDataParserContext(ContentIdentifier(eventViewerFiles),
                    new DataDirectoryParser(directoryInfo, null, wiFiEventViewerFileParser, null, null)));
            }

            if (topTraceFiles.Any())
            {
                contexts.Add(new DebugDataParserContext(ContentIdentifier(topTraceFiles),
                    new DataDirectoryParser(directoryInfo, null, null, directoryParsingData.TopFwParsingData,
                        m_TraceParserServiceFactory.GetTopTraceParserService())));
            }

            return contexts;
        }

        /// <summary>
        /// Files with no dump time of their own are named by their contents, so a copy in another
        /// folder is the same context.
        /// </summary>
        private static long ContentIdentifier(IEnumerable<FileInfo> files)
        {
            using (var hash = IncrementalHash.CreateHash(HashAlgorithmName.SHA256))
            {
                // Sorted by name with ordinal comparison, so the identifier does not depend on the
                // order GetFiles returns.
                foreach (var file in files.OrderBy(file => file.Name, StringComparer.Ordinal))
                {
                    // Each file is read whole into memory.
                    hash.AppendData(System.IO.File.ReadAllBytes(file.FullName));
                }

                // Keeps the first 8 of the 32 hash bytes, read in the machine's byte order; for
                // example, bytes 01 00 00 00 00 00 00 00 give 1 on a little-endian machine.
                return BitConverter.ToInt64(hash.GetHashAndReset(), 0);
            }
        }

        /// <summary>
        /// Returns the first IYoyoDumpSwInfo found among the folder's firmware data files, in
        /// GetFiles order. Unreadable files are logged and skipped, and the result is null when
        /// none is found.
        /// </summary>
        public IYoyoDumpSwInfo GetYoyoDumpSwInfoFromDir(DirectoryInfo directoryInfo)
        {
            foreach (var fwDataFile in directoryInfo.GetFiles().Where(file => DataDirectoryParser.FwDataFileExt.Contains(file.Extension)))
            {
                try
                {
                    var dumpSwInfo = m_WiFiFwDataContainerProvider.GetWiFiFwDataContainer(fwDataFile).GetAllDumpDatas()
                        .SelectMany(dumpData => dumpData.Item2)
                        .Select(context => context.DumpData.Data)
                        .OfType<IYoyoDumpSwInfo>()
                        .FirstOrDefault();
                    if (dumpSwInfo != null)
                    {
                        return dumpSwInfo;
                    }
                }
                catch (Exception ex)
                {
                    InternalLog.LogError(ex.ToString());
                }
            }

            return null;
        }
    }
}

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Dorvadex.DebugData.Parser.Core.Api.Data.Directory;
using Dorvadex.DebugData.Parser.Core.Api.Data.File;
using Dorvadex.DebugData.Parser.Core.Api.Parsers.Data.Fw;
using Dorvadex.DebugData.Parser.Core.Api.Parsers.Directory;
using Dorvadex.DebugData.Parser.Core.Imp.Parsers.Directory.Data;
using Dorvadex.DebugData.Parser.Core.Imp.Parsers.File.Data;
using Dorvadex.DebugData.Parser.Core.Imp.Parsers.File.WiFi.Container;
using Dorvadex.DebugData.Parser.Core.Imp.Parsers.File.WiFi.EventViewer;
using Evdaren.Data.Formatter.File.Text;
using Evdaren.Data.Software;
using Logger.Core.Log;
using ValvoTix.TraceParser.Net.Api.Service.Data.Top;
using ValvoTix.TraceParser.Net.Api.Service.Top;

namespace Dorvadex.DebugData.Parser.Core.Imp.Parsers.Directory
{
    /// <summary>
    /// Walks the files of a debug-data folder and hands each to the parser of its kind that it
    /// holds: .etl and .dump files to the WiFi firmware data container of its provider (a file the
    /// provider does not serve is left alone), the event-viewer files to its event-viewer parser
    /// and, with top firmware data, the top trace files to the top trace parser. Output is written
    /// beside the input; a file that fails gives a failed result and the others go on.
    /// </summary>
    internal class DataDirectoryParser : IDataDirectoryParser, IDisposable
    {
        internal static readonly string[] FwDataFileExt = { ".etl", ".dump" };
        internal const string TopTraceFileExt = ".bin";
        private const string DevTraceFilePattern = "*.yaml";

        private readonly DirectoryInfo m_DataDirectoryInfo;
        private readonly IWiFiFwDataContainerProvider m_WiFiFwDataContainerProvider;
        private readonly IWiFiEventViewerFileParser m_WiFiEventViewerFileParser;
        private readonly FwParsingData m_TopFwParsingData;
        private readonly ITopTraceParserService m_TopTraceParserService;
        private readonly IFileParsingResult m_FailedResult;

        internal DataDirectoryParser(DirectoryInfo dataDirectoryInfo, IWiFiFwDataContainerProvider wiFiFwDataContainerProvider,
            IWiFiEventViewerFileParser wiFiEventViewerFileParser, FwParsingData topFwParsingData, ITopTraceParserService topTraceParserService)
        {
            m_DataDirectoryInfo = dataDirectoryInfo;
            m_WiFiFwDataContainerProvider = wiFiFwDataContainerProvider;
            m_WiFiEventViewerFileParser = wiFiEventViewerFileParser;
            m_TopFwParsingData = topFwParsingData;
            m_TopTraceParserService = topTraceParserService;
        }

        /// <summary>
        /// For a file whose data could not even be read: parsing gives only its failed result.
        /// </summary>
        internal DataDirectoryParser(DirectoryInfo dataDirectoryInfo, IFileParsingResult failedResult)
        {
            m_DataDirectoryInfo = dataDirectoryInfo;
            m_FailedResult = failedResult;
        }

        public IDirectoryParsingResult ParseDebugData()
        {
            var results = new List<IFileParsingResult>();
            if (m_FailedResult != null)
            {
                results.Add(m_FailedResult);
            }

            foreach (var fileInfo in m_DataDirectoryInfo.GetFiles())
            {
                if (FwDataFileExt.Contains(fileInfo.Extension))
                {
                    var wiFiFwDataContainer = m_WiFiFwDataContainerProvider?.GetWiFiFwDataContainer(fileInfo);
                    if (wiFiFwDataContainer != null)
                    {
                        results.AddRange(ParseFwDataFile(fileInfo, wiFiFwDataContainer));
                    }
                }
                else if (m_TopFwParsingData != null && fileInfo.Extension == TopTraceFileExt)
                {
                    results.Add(ParseTopTraceFile(fileInfo));
                }
            }

            if (m_WiFiEventViewerFileParser != null)
            {
                results.AddRange(m_WiFiEventViewerFileParser.Parse());
            }

            return new DirectoryParsingResult { FilesParsingResults = results };
        }

        public void Dispose()
        {
            (m_WiFiFwDataContainerProvider as IDisposable)?.Dispose();
        }

        /// <summary>
        /// Writes every region of each dump of the file as text into the dump's folder; one result
        /// per dump, whose FilePath is that folder.
        /// </summary>
        private IEnumerable<IFileParsingResult> ParseFwDataFile(FileInfo fileInfo, IWiFiFwDataContainer wiFiFwDataContainer)
        {
            var results = new List<IFileParsingResult>();
            try
            {
                InternalLog.LogTrace("Going to parse " + fileInfo.FullName + "...");
                foreach (var dumpData in wiFiFwDataContainer.GetAllDumpDatas())
                {
                    var fileFormatterContexts = dumpData.Item2.ToList();
                    var dumpSwInfo = fileFormatterContexts.Select(context => context.DumpData.Data).OfType<IYoyoDumpSwInfo>().FirstOrDefault();
                    var formatter = new EvdarenDataToTextFileFormatter(dumpSwInfo);
                    var writtenFiles = fileFormatterContexts.SelectMany(formatter.FormatEvdarenDataToTextFile).ToList();
                    results.Add(writtenFiles.Any()
                        ? new FileParsingResult
                        {
                            HasPassed = true,
                            Message = "Successfully parsed " + fileInfo.FullName + ".",
                            FilePath = Path.GetDirectoryName(writtenFiles.First())
                        }
                        : new FileParsingResult
                        {
                            HasPassed = false,
                            Message = "No debug data to write in " + fileInfo.FullName + "."
                        });
                }
            }
            catch (Exception ex)
            {
                InternalLog.LogError(ex.ToString());
                results.Add(new FileParsingResult
                {
                    HasPassed = false,
                    Message = "Failed to parse " + fileInfo.FullName + ": " + ex.Message
                });
            }

            return results;
        }

        /// <summary>
        /// Parses the trace with the DevTrace's dev-trace file into a folder named after the trace,
        /// beside it.
        /// </summary>
        private IFileParsingResult ParseTopTraceFile(FileInfo traceFile)
        {
            try
            {
                var devTraceDirectoryInfo = m_TopFwParsingData.DevTraceDirectoryInfo;
                var devTraceFile = devTraceDirectoryInfo.GetFiles(DevTraceFilePattern).FirstOrDefault() ??
                                   throw new FileNotFoundException("No dev trace file in " + devTraceDirectoryInfo.FullName + ".");
                var outputDirectory = new DirectoryInfo(Path.Combine(traceFile.DirectoryName, Path.GetFileNameWithoutExtension(traceFile.Name)));
                var writtenFiles = m_TopTraceParserService.ParseDataToFiles(new TopFileTraceData
                {
                    TraceFilePath = traceFile,
                    OutputDirectory = outputDirectory,
                    DevTraceFilePath = devTraceFile,
                    RegisterFilesDirectory = devTraceDirectoryInfo
                }).ToList();
                return writtenFiles.Any()
                    ? new FileParsingResult { HasPassed = true, Message = "Successfully parsed " + traceFile.FullName + ".", FilePath = outputDirectory.FullName }
                    : new FileParsingResult { HasPassed = false, Message = "No trace data to write in " + traceFile.FullName + "." };
            }
            catch (Exception ex)
            {
                InternalLog.LogError(ex.ToString());
                return new FileParsingResult
                {
                    HasPassed = false,
                    Message = "Failed to parse " + traceFile.FullName + ": " + ex.Message
                };
            }
        }
    }
}

/*
 * Writes ETW events straight to ETL files on disk. Starting creates the target directory and file
 * if they are missing, then opens a file-backed session. That session is circular when a circular
 * buffer size is set, or split into several files when a maximum file size is set instead.
 * ProcessData holds the base class's collecting task on a stop event until StopCollecting, which
 * stops the session, releases the task and lists the directory's .etl files. In multi-file mode
 * the base file is deleted, and each of this session's numbered pieces is renamed so that its
 * suffix sits in parentheses.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Etw.Core.Api.Buffer;
using Etw.Core.Api.DataCollector.EtwFile;
using Etw.Core.Api.DataCollector.Generic.Configuration;
using Etw.Core.DataCollector.EtwApiImp.Base;
using Logger.Core.Log;

namespace Etw.Core.DataCollector.EtwApiImp.EtwFile
{
    internal class FileDataCollector : DataCollectorBase, IFileDataCollector
    {
        private static readonly string s_dataCollectorEtlFileExtension = ".etl";

        private readonly FileDataConfiguration m_FileDataConfiguration;
        /// <summary>
        /// Blocks ProcessData for the lifetime of the session; only StopCollecting sets it.
        /// </summary>
        private readonly ManualResetEventSlim m_StopManualResetEventSlim;

        internal FileDataCollector(FileDataConfiguration fileDataConfiguration): base(fileDataConfiguration)
        {
            m_FileDataConfiguration = fileDataConfiguration;
            m_StopManualResetEventSlim = new ManualResetEventSlim();
        }

        public void StartCollecting()
        {
            Start();
        }

        /// <summary>
        /// Returns every .etl file in the target's directory, which can include files that this
        /// session did not write.
        /// </summary>
        public IEnumerable<string> StopCollecting()
        {
            Stop();
            // Releases ProcessData, so the collecting task ends after Stop.
            m_StopManualResetEventSlim.Set();

            var directoryName = Path.GetDirectoryName(m_FileDataConfiguration.FilePath);
            // With no directory, no files are returned.
            if(!Directory.Exists(directoryName))
            {
                return Enumerable.Empty<string>();
            }

            var filesList = Directory.GetFiles(directoryName, $"*{s_dataCollectorEtlFileExtension}");
            // A circular buffer writes the base file alone, even with a size limit set.
            if (m_FileDataConfiguration.FileMaxSizeMegaBytes == 0 || GenericDataConfiguration.SessionConfiguration.CircularBufferMB > 0)
            {
                return filesList;
            }

            // From here on, multi-file mode applies: the base path is deleted and excluded below,
            // leaving only the pieces.
            if (File.Exists(m_FileDataConfiguration.FilePath))
            {
                File.Delete(m_FileDataConfiguration.FilePath);
            }

            // Pieces that fail to rename come back as null and are filtered out, so the result can
            // be shorter than the directory listing.
            filesList = filesList.Where(etlFile => Path.GetFileName(etlFile) != Path.GetFileName(m_FileDataConfiguration.FilePath))
                                 .Select(RenameCaptureFilesAndGet).Where(file => !string.IsNullOrEmpty(file))
                                 .ToArray();
            return filesList;
        }

        protected override void CreateTraceEventSession()
        {
            // An empty file is created at the configured path, and its directory too if needed,
            // before the session opens it with the Create option.
            if (!File.Exists(m_FileDataConfiguration.FilePath))
            {
                var directoryName = Path.GetDirectoryName(m_FileDataConfiguration.FilePath);
                if (!Directory.Exists(directoryName))
                {
                    Directory.CreateDirectory(directoryName);
                }
                using (File.Create(m_FileDataConfiguration.FilePath)) { }
            }

            TraceEventSession = new Microsoft.Diagnostics.Tracing.Session.TraceEventSession(GenericDataConfiguration.SessionConfiguration.SessionName,
                                                                                            m_FileDataConfiguration.FilePath,
                                                                                            Microsoft.Diagnostics.Tracing.Session.TraceEventSessionOptions.Create)
                                {
                                    CpuSampleIntervalMSec = 0.125f,
                                    BufferQuantumKB = GenericDataConfiguration.SessionConfiguration.FlushBufferKB,
                                    BufferSizeMB = GenericDataConfiguration.SessionConfiguration.SessionBufferMB,
                                    EnableProviderTimeoutMSec = 0
                                };

            // A circular buffer takes priority: when its size is nonzero, MultiFileMB is never
            // set, which matches the check in StopCollecting.
            if (GenericDataConfiguration.SessionConfiguration.CircularBufferMB > 0)
            {
                TraceEventSession.CircularBufferMB = GenericDataConfiguration.SessionConfiguration.CircularBufferMB;
            }
            else if (m_FileDataConfiguration.FileMaxSizeMegaBytes > 0)
            {
                TraceEventSession.MultiFileMB = m_FileDataConfiguration.FileMaxSizeMegaBytes;
            }
        }

        /// <summary>
        /// Returning false tells the base loop that the run ended normally, so it does not build a
        /// new session.
        /// </summary>
        protected override bool ProcessData()
        {
            m_StopManualResetEventSlim.Wait();
            return false;
        }

        /// <summary>
        /// Flushes buffered events to the file before the base class stops the session.
        /// </summary>
        protected override void OnDisposing()
        {
            TraceEventSession?.Flush();
        }

        private string RenameCaptureFilesAndGet(string capturesFile)
        {
            try
            {
                var captureFileName = Path.GetFileNameWithoutExtension(m_FileDataConfiguration.FilePath);
                var capturesFileName = Path.GetFileName(capturesFile);
                // Only this session's pieces, named "<base>_<n>.etl", are renamed; any other .etl
                // file, an earlier renamed piece too, is returned as it is.
                if (!capturesFileName.StartsWith(captureFileName + "_", StringComparison.InvariantCultureIgnoreCase))
                {
                    return capturesFile;
                }
                // For example, with base "cap" and piece "cap_3.etl", startIndex is 3 and endIndex
                // is 5. The text between is "_3", and the file is moved to "cap(_3).etl" in the
                // base file's directory.
                var startIndex = captureFileName.Length;
                var endIndex = capturesFileName.LastIndexOf(s_dataCollectorEtlFileExtension, StringComparison.InvariantCultureIgnoreCase);
                var dateTime = capturesFileName.Substring(startIndex, endIndex - startIndex);
                var destination = Path.Combine(Path.GetDirectoryName(m_FileDataConfiguration.FilePath), $"{captureFileName}({dateTime}){s_dataCollectorEtlFileExtension}");
                File.Move(capturesFile, destination);
                return destination;
            }
            catch(Exception ex)
            {
                // Any failure, such as a destination that already exists, is logged and yields
                // null, which StopCollecting filters out.
                InternalLog.LogError(ex.ToString());
                return null;
            }
        }
    }
}

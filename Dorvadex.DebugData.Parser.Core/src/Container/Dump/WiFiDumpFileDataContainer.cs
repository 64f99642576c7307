/*
 * Lazily turns one dump file into a single timestamped batch of formatter contexts and caches it
 * until disposal. GetAllDumpDatas asks the image detector whether the path is a dump image, has
 * the image parser extract its data items, and dates the batch from the file name or, failing
 * that, from the file's last write time. Dispose drops the cache, so a later call rebuilds it from
 * the file, and both methods lock on the instance so building and clearing never overlap.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Types.Extensions.String;
using Evdaren.Data.Formatter.Context;
using Evdaren.Data.ImageParser.Parser;
using Evdaren.Data.ImageParser.YoyoImageDetector;

namespace Dorvadex.DebugData.Parser.Core.Imp.Parsers.File.WiFi.Container.Dump
{
    internal class WiFiDumpFileDataContainer : IWiFiFwDataContainer, IDisposable
    {
        /// <summary>
        /// Used both to read the time out of the file name and to name each context's output
        /// folder.
        /// </summary>
        private static readonly string TimeStampPattern = @"yyyy-MM-dd_HH-mm-ss-fff";

        /// <summary>
        /// Null means not built yet; once built it holds no entry for a non-dump file and exactly
        /// one entry otherwise.
        /// </summary>
        private List<Tuple<DateTime, IEnumerable<YoyoFileFormatterContext>>> m_FileFormatterContexts;
        private readonly FileInfo m_DumpFile;
        private readonly IYoyoImageParser m_ImageParser;
        private readonly IYoyoDumpImageDetector m_YoyoDumpImageDetector;

        internal WiFiDumpFileDataContainer(FileInfo dumpFile, IYoyoImageParser imageParser, 
            IYoyoDumpImageDetector yoyoDumpImageDetector)
        {
            m_DumpFile = dumpFile;
            m_ImageParser = imageParser;
            m_YoyoDumpImageDetector = yoyoDumpImageDetector;
        }

        public IEnumerable<Tuple<DateTime, IEnumerable<YoyoFileFormatterContext>>> GetAllDumpDatas()
        {
            lock (this)
            {
                if (m_FileFormatterContexts != null)
                {
                    return m_FileFormatterContexts;
                }

                m_FileFormatterContexts = new List<Tuple<DateTime, IEnumerable<YoyoFileFormatterContext>>>();

                var dumpFilePath = m_DumpFile.FullName.AlignFilePathToLongPath();
                if (! m_YoyoDumpImageDetector.IsYoyoDumpImage(dumpFilePath))
                {
                    // The cache already holds an empty list here, so later calls also return no
                    // data without asking the detector again.
                    return Enumerable.Empty<Tuple<DateTime, IEnumerable<YoyoFileFormatterContext>>>();
                }

                var yoyoDumpDatas = m_ImageParser.GetAllYoyoDataFromDumpFile(dumpFilePath);
                var systemTime = ParseDateTimeFromFile(dumpFilePath);

                // The inner sequence is a deferred Select, so every enumeration creates fresh
                // context objects, each pointing at a folder beside the dump that is named by the
                // formatted time.
                m_FileFormatterContexts.Add(Tuple.Create(systemTime,
                    yoyoDumpDatas.Select(yoyoDumpData => new YoyoFileFormatterContext
                    {
                        DirectoryPath = Path.Combine(Path.GetDirectoryName(dumpFilePath), systemTime.ToString(TimeStampPattern)).AlignPathToLongPath(),
                        DumpData = yoyoDumpData
                    })));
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

        /// <summary>
        /// Expects a name like prefix_&lt;date&gt;_&lt;time&gt;: the text after the first
        /// underscore must itself contain an underscore and then match TimeStampPattern exactly in
        /// the current culture. With no underscore at all, or a remainder that fails to parse, the
        /// last write time is used. A remainder with no second underscore returns the current time
        /// instead.
        /// </summary>
        private DateTime ParseDateTimeFromFile(string dumpFilePath)
        {
            var filenameWithoutExtension = Path.GetFileNameWithoutExtension(dumpFilePath);
            var timestampIndex = filenameWithoutExtension.IndexOf("_", StringComparison.InvariantCultureIgnoreCase);
            if (timestampIndex > -1)
            {
                var timestamp = filenameWithoutExtension.Substring(timestampIndex + 1);
                timestampIndex = timestamp.IndexOf("_", StringComparison.InvariantCultureIgnoreCase);
                if (timestampIndex == -1)
                {
                    return DateTime.Now;
                }

                if(DateTime.TryParseExact(timestamp, TimeStampPattern,
                    CultureInfo.CurrentCulture, DateTimeStyles.None, out var time))
                {
                    return time;
                }
            }

            return System.IO.File.GetLastWriteTime(dumpFilePath);
        }
    }
}

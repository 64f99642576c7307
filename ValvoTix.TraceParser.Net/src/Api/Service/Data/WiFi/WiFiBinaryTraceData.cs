using System.Collections.Generic;
using System.IO;

namespace ValvoTix.TraceParser.Net.Api.Service.Data.WiFi
{
    /// <summary>
    /// A plain settable holder for WiFi traces. Its setters do no checks.
    /// </summary>
    public class WiFiBinaryTraceData : ITraceBinaryData
    {
        public IEnumerable<byte> YoyoData { get; set; }
        public FileInfo DevTraceFilePath { get; set; }
        public DirectoryInfo RegisterFilesDirectory { get; set; }
        public FileInfo StringsFilePath { get; set; }
        public FileInfo MemoryLayoutFilePath { get; set; }
    }
}

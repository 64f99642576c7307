using System.IO;

namespace ValvoTix.TraceParser.Net.Api.Service.Data.WiFi
{
    /// <summary>
    /// A plain settable holder for WiFi trace files. Its setters do no checks.
    /// </summary>
    public class WiFiFileTraceData : ITraceFileData
    {
        public FileInfo TraceFilePath { get; set; }
        public DirectoryInfo OutputDirectory { get; set; }
        public FileInfo DevTraceFilePath { get; set; }
        public DirectoryInfo RegisterFilesDirectory { get; set; }
        public FileInfo StringsFilePath { get; set; }
        public FileInfo MemoryLayoutFilePath { get; set; }
    }
}

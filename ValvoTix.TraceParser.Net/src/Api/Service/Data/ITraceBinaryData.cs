using System.Collections.Generic;
using System.IO;

namespace ValvoTix.TraceParser.Net.Api.Service.Data
{
    /// <summary>
    /// Trace bytes and the dev-trace files that describe them. StringsFilePath and
    /// MemoryLayoutFilePath may be null.
    /// </summary>
    public interface ITraceBinaryData
    {
        IEnumerable<byte> YoyoData { get; }
        FileInfo DevTraceFilePath { get; }
        DirectoryInfo RegisterFilesDirectory { get; }
        FileInfo StringsFilePath { get; }
        FileInfo MemoryLayoutFilePath { get; }
    }
}

using System.IO;

namespace ValvoTix.TraceParser.Net.Api.Service.Data
{
    /// <summary>
    /// A trace file, the dev-trace files that describe it and the folder the parsed text goes to.
    /// StringsFilePath and MemoryLayoutFilePath may be null.
    /// </summary>
    public interface ITraceFileData
    {
        FileInfo TraceFilePath { get; }
        DirectoryInfo OutputDirectory { get; }
        FileInfo DevTraceFilePath { get; }
        DirectoryInfo RegisterFilesDirectory { get; }
        FileInfo StringsFilePath { get; }
        FileInfo MemoryLayoutFilePath { get; }
    }
}

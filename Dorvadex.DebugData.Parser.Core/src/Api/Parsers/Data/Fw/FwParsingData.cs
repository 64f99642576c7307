using System.IO;

namespace Dorvadex.DebugData.Parser.Core.Api.Parsers.Data.Fw
{
    /// <summary>
    /// The DevTrace folder (dev-trace YAML, register headers, ELF) of one firmware.
    /// </summary>
    public class FwParsingData
    {
        public DirectoryInfo DevTraceDirectoryInfo { get; set; }
    }
}

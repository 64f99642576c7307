using System.IO;
using Dorvadex.DebugData.Parser.Core.Api.Parsers.Data.Fw;

namespace Dorvadex.DebugData.Parser.Core.Api.Parsers.Directory.Data
{
    /// <summary>
    /// A debug-data folder and the firmware data to parse it with; without TopFwParsingData the
    /// top trace files are left alone.
    /// </summary>
    public class DirectoryParsingData
    {
        public DirectoryInfo DataDirectoryInfo { get; set; }

        public FwParsingData WiFiFwParsingData { get; set; }

        public FwParsingData TopFwParsingData { get; set; }
    }
}

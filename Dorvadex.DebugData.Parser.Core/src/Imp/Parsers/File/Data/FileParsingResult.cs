using Dorvadex.DebugData.Parser.Core.Api.Data.File;

namespace Dorvadex.DebugData.Parser.Core.Imp.Parsers.File.Data
{
    internal class FileParsingResult : IFileParsingResult
    {
        public bool HasPassed { get; set; }

        /// <summary>
        /// Null on failure. On success it is an output folder for dumps and traces, or the returned
        /// file path for event-viewer files.
        /// </summary>
        public string FilePath { get; set; }

        public string Message { get; set; }
    }
}

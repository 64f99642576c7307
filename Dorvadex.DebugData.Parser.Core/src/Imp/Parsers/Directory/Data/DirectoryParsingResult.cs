using System.Collections.Generic;
using Dorvadex.DebugData.Parser.Core.Api.Data.Directory;
using Dorvadex.DebugData.Parser.Core.Api.Data.File;

namespace Dorvadex.DebugData.Parser.Core.Imp.Parsers.Directory.Data
{
    internal class DirectoryParsingResult : IDirectoryParsingResult
    {
        /// <summary>
        /// DataDirectoryParser sets this from a List, so it can be enumerated more than once.
        /// </summary>
        public IEnumerable<IFileParsingResult> FilesParsingResults { get; set; }
    }
}

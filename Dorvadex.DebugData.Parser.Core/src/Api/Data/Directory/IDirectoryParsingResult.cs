using System.Collections.Generic;
using Dorvadex.DebugData.Parser.Core.Api.Data.File;

namespace Dorvadex.DebugData.Parser.Core.Api.Data.Directory
{
    /// <summary>
    /// Holds the per-file results of one directory parse.
    /// </summary>
    public interface IDirectoryParsingResult
    {
        IEnumerable<IFileParsingResult> FilesParsingResults { get; }
    }
}

using Dorvadex.DebugData.Parser.Core.Api.Data.Directory;

namespace Dorvadex.DebugData.Parser.Core.Api.Parsers.Directory
{
    public interface IDataDirectoryParser
    {
        /// <summary>
        /// Parses the folder's files that belong to this parser, one result per file.
        /// </summary>
        IDirectoryParsingResult ParseDebugData();
    }
}

using System.Collections.Generic;
using System.IO;
using Dorvadex.DebugData.Parser.Core.Api.Context;
using Dorvadex.DebugData.Parser.Core.Api.Parsers.Directory.Data;
using Evdaren.Data.Software;

namespace Dorvadex.DebugData.Parser.Core.Api.Factory
{
    public interface IDebugDataParserFactory
    {
        /// <summary>
        /// The parser contexts of the folder's debug data.
        /// </summary>
        IEnumerable<IDebugDataParserContext> GetDebugDataDirectoryContexts(DirectoryParsingData directoryParsingData);

        /// <summary>
        /// The software info of the first firmware dump in the folder that holds one, else null.
        /// </summary>
        IYoyoDumpSwInfo GetYoyoDumpSwInfoFromDir(DirectoryInfo directoryInfo);
    }
}

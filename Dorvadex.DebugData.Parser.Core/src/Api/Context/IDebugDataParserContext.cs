using System;
using Dorvadex.DebugData.Parser.Core.Api.Parsers.Directory;

namespace Dorvadex.DebugData.Parser.Core.Api.Context
{
    /// <summary>
    /// One piece of debug data of a folder (a firmware dump event, or the folder's event logs),
    /// named by ContextIdentifier, with the parser that writes it out. The same dump found in two
    /// folders has the same identifier.
    /// </summary>
    public interface IDebugDataParserContext : IDisposable
    {
        long ContextIdentifier { get; }

        IDataDirectoryParser DataDirectoryParser { get; }
    }
}

using System;
using Dorvadex.DebugData.Parser.Core.Api.Context;
using Dorvadex.DebugData.Parser.Core.Api.Parsers.Directory;

namespace Dorvadex.DebugData.Parser.Core.Imp.Context
{
    /// <summary>
    /// Pairs an identifier with the parser of one folder. Disposing the context disposes the
    /// parser.
    /// </summary>
    internal class DebugDataParserContext : IDebugDataParserContext
    {
        internal DebugDataParserContext(long contextIdentifier, IDataDirectoryParser dataDirectoryParser)
        {
            ContextIdentifier = contextIdentifier;
            DataDirectoryParser = dataDirectoryParser;
        }

        public long ContextIdentifier { get; }

        public IDataDirectoryParser DataDirectoryParser { get; }

        /// <summary>
        /// Disposes the parser, and with it the data it was given.
        /// </summary>
        public void Dispose()
        {
            (DataDirectoryParser as IDisposable)?.Dispose();
        }
    }
}

using System.Collections.Generic;
using Dorvadex.DebugData.Parser.Core.Api.Data.File;

namespace Dorvadex.DebugData.Parser.Core.Imp.Parsers.File.WiFi.EventViewer
{
    internal interface IWiFiEventViewerFileParser
    {
        /// <summary>
        /// The implementation returns results in no fixed order, because it fills a ConcurrentBag.
        /// </summary>
        IEnumerable<IFileParsingResult> Parse();
    }
}

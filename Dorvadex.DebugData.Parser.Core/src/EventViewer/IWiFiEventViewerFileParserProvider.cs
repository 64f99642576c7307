using System.Collections.Generic;
using System.IO;

namespace Dorvadex.DebugData.Parser.Core.Imp.Parsers.File.WiFi.EventViewer
{
    internal interface IWiFiEventViewerFileParserProvider
    {
        /// <summary>
        /// The parser keeps this sequence and enumerates it during Parse, not here.
        /// </summary>
        IWiFiEventViewerFileParser GetWiFiEventViewerFileParser(IEnumerable<FileInfo> fileInfos);
    }
}

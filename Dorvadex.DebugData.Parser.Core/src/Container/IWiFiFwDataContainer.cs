using System;
using System.Collections.Generic;
using Evdaren.Data.Formatter.Context;

namespace Dorvadex.DebugData.Parser.Core.Imp.Parsers.File.WiFi.Container
{
    /// <summary>
    /// The firmware dump data of one file, grouped by the time of each dump.
    /// </summary>
    internal interface IWiFiFwDataContainer : IDisposable
    {
        IEnumerable<Tuple<DateTime, IEnumerable<YoyoFileFormatterContext>>> GetAllDumpDatas();
    }
}

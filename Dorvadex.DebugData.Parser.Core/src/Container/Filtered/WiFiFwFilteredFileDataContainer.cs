/*
 * Holds a fixed list of dated context batches copied from the constructor argument and hands it
 * out unchanged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Evdaren.Data.Formatter.Context;

namespace Dorvadex.DebugData.Parser.Core.Imp.Parsers.File.WiFi.Container.Filtered
{
    internal class WiFiFwFilteredFileDataContainer : IWiFiFwDataContainer, IDisposable
    {
        private readonly List<Tuple<DateTime, IEnumerable<YoyoFileFormatterContext>>> m_DumpDatas;

        internal WiFiFwFilteredFileDataContainer(IEnumerable<Tuple<DateTime, IEnumerable<YoyoFileFormatterContext>>> dumpDatas)
        {
            // ToList copies the outer sequence once; the inner sequences are kept as given.
            m_DumpDatas = dumpDatas.ToList();
        }

        public void Dispose()
        {
            // Clearing is permanent: later calls return an empty list rather than rebuilding.
            m_DumpDatas.Clear();
        }

        public IEnumerable<Tuple<DateTime, IEnumerable<YoyoFileFormatterContext>>> GetAllDumpDatas()
        {
            return m_DumpDatas;
        }
    }
}

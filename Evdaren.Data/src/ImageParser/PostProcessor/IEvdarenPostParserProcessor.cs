using System.Collections.Generic;
using Evdaren.Data.Formatter.File.Dump.Data;
using Evdaren.Data.Region;

namespace Evdaren.Data.ImageParser.PostProcessor
{
    internal interface IEvdarenPostParserProcessor
    {
        /// <summary>
        /// The list is passed by ref, so an implementation may replace the list itself.
        /// </summary>
        void PostProcessEvdarenData(ref List<YoyoDumpData<IFwRegionData>> evdarenDumpDatas);
    }
}

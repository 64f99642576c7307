using System.Collections.Generic;
using Evdaren.Data.Formatter.File.Dump.Data;
using Evdaren.Data.Region;

namespace Evdaren.Data.ImageParser.Parser
{
    public interface IYoyoImageParser
    {
        /// <summary>
        /// Reads all regions of a dump file.
        /// </summary>
        IEnumerable<YoyoDumpData<IFwRegionData>> GetAllYoyoDataFromDumpFile(string dumpFilePath);
    }
}

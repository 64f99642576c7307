using Evdaren.Data.Formatter.File.Dump.Data;
using Evdaren.Data.Region;

namespace Evdaren.Data.Formatter.Context
{
    /// <summary>
    /// One region to write as text, and the folder to write it to.
    /// </summary>
    public class YoyoFileFormatterContext
    {
        public string DirectoryPath { get; set; }

        public YoyoDumpData<IFwRegionData> DumpData { get; set; }
    }
}

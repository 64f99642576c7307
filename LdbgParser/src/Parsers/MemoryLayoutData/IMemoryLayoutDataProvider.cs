/*
 * Gathers all memory layout data found in a devtrace directory.
 */
using System.IO;

namespace LdbgParser.Parsers.MemoryLayoutData
{
    public interface IMemoryLayoutDataProvider
    {
        MemoryLayoutData GetAllMemoryLayoutData(DirectoryInfo devTraceDir);
    }
}

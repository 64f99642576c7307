/*
 * Builds two sets of lookup maps, one from the LMAC listing file and one from the UMAC listing
 * file, both expected in the given trace directory. Each set holds three dictionaries taken
 * straight from a MemoryLayout built on that file; the returned objects share those dictionary
 * instances rather than copies.
 */
using System.Collections.Generic;
using System.IO;

namespace LdbgParser.Parsers.MemoryLayoutData
{
    public class MemoryLayoutData
    {
        public MemoryLayoutDataMaps LmacMemoryLayoutDataMaps { get; set; }
        public MemoryLayoutDataMaps UmacMemoryLayoutDataMaps { get; set; }
    }

    public class MemoryLayoutDataMaps
    {
        /// <summary>
        /// Keyed by a global variable's low address, giving its name.
        /// </summary>
        public Dictionary<uint, string> LowAddressToGlobalVarName { get; set; }
        public Dictionary<uint, string> Pc2AsmLine { get; set; }
        public Dictionary<uint, string> Pc2Func { get; set; }
    }

    public class MemoryLayoutDataProvider: IMemoryLayoutDataProvider
    {
        /// <summary>
        /// Both file names are joined to the directory's full path, so only files directly inside
        /// that directory are read.
        /// </summary>
        private readonly string m_LmacMemoryLayoutFile = "a.lst";
        private readonly string m_UmacMemoryLayoutFile = "umac_fw.lst";

        /// <summary>
        /// Builds both layouts before assembling the result.
        /// </summary>
        public MemoryLayoutData GetAllMemoryLayoutData(DirectoryInfo devTraceDir)
        {
            var lmacMemoryLayout = new MemoryLayout(Path.Combine(devTraceDir.FullName, m_LmacMemoryLayoutFile));
            var umacMemoryLayout = new MemoryLayout(Path.Combine(devTraceDir.FullName, m_UmacMemoryLayoutFile));

            return new MemoryLayoutData()
            {
                LmacMemoryLayoutDataMaps = new MemoryLayoutDataMaps()
                {
                    LowAddressToGlobalVarName = lmacMemoryLayout.m_MapLowAddressToGlobalVarName,
                    Pc2AsmLine = lmacMemoryLayout.m_MapPc2AsmLine,
                    Pc2Func = lmacMemoryLayout.m_MapPc2Func
                },
                UmacMemoryLayoutDataMaps = new MemoryLayoutDataMaps()
                {
                    LowAddressToGlobalVarName = umacMemoryLayout.m_MapLowAddressToGlobalVarName,
                    Pc2AsmLine = umacMemoryLayout.m_MapPc2AsmLine,
                    Pc2Func = umacMemoryLayout.m_MapPc2Func
                }
            };
        }
    }

}

using PRINEREL.BiosTool.Net.Data;

namespace PRINEREL.BiosTool.Net.Service
{
    /// <summary>
    /// Service to parse JSON spec file about BIOS related internals.
    /// </summary>
    internal interface IBiosSpecParser
    {
        /// <summary>
        /// Deserialize and return Bios Config Object.
        /// </summary>
        BiosConf ParseSpecFile(string specJson);
    }
}

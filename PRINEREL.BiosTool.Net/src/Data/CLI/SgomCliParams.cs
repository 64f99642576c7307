using Newtonsoft.Json;

namespace PRINEREL.BiosTool.Net.Data.CLI
{
    /// <summary>
    /// SGOM command line interface parameters.
    /// </summary>
    internal class SgomCliParams
    {
        /// <summary>
        /// Full path to the SGOMDB file.
        /// </summary>
        [JsonProperty("f")]
        internal string SgomDBFile { get; set; } = null;

        /// <summary>
        /// Compare flag.
        /// </summary>
        [JsonProperty("vj")]
        internal bool? Compare { get; set; } = false;
    }
}

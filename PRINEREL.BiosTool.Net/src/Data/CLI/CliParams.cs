using Newtonsoft.Json;

namespace PRINEREL.BiosTool.Net.Data.CLI
{
    /// <summary>
    /// Parameters expected to be sent from CLI.
    /// </summary>
    internal class CliParams
    {
        /// <summary>
        /// Table Name.
        /// </summary>
        [JsonProperty("tn")]
        internal string TableName { get; set; } = "";

        /// <summary>
        /// Validated BIOS spec file path to load from.
        /// If not set, reads from BIOS. 
        /// </summary>
        [JsonProperty("f")]
        internal string InputFile { get; set; } = null;

        /// <summary>
        /// Output file to dump the table to.
        /// </summary>
        [JsonProperty("of")]
        internal string OutputFile { get; set; } = null;

        /// <summary>
        /// Verbose output.
        /// </summary>
        [JsonProperty("v")]
        internal string Verbose { get; set; } = null;
    }
}

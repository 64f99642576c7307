using Newtonsoft.Json;

namespace PRINEREL.BiosTool.Net.Data
{
    /// <summary>
    /// Validate spec file parameters.
    /// </summary>
    internal class ValidateMessage
    {
        /// <summary>
        /// Full path to the spec file.
        /// </summary>
        [JsonProperty("specFile")]
        internal string SpecFile { get; set; } = null;
    }
}

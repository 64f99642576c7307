using Newtonsoft.Json;

namespace PRINEREL.BiosTool.Net.Data.CLI
{
    /// <summary>
    /// Response to command line interface.
    /// </summary>
    internal class CliResponse
    {
        /// <summary>
        /// Operation result.
        /// </summary>
        [JsonProperty("result")]
        internal bool Result { get; set; }
        
        /// <summary>
        /// Error code.
        /// </summary>
        [JsonProperty("errorCode")]
        internal int ErrorCode { get; set; }

        /// <summary>
        /// Message.
        /// </summary>
        [JsonProperty("message")]
        internal string Message { get; set; } = null;
    }
}

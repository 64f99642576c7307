/*
 * Serializable record of two folder paths, an index and a list of context ids.
 */
namespace DebugData.Parser.Service
{
    [System.Serializable]
    internal class ParsingDbData
    {
        public string DebugFolder { get; set; } = null;
        public string DevTraceFolder { get; set; } = null;
        public System.Int32 Index { get; set; }
        /// <summary>
        /// Starts null, not empty, so check for null before adding ids.
        /// </summary>
        public System.Collections.Generic.List<long> ContextIds { get; set; } = null;
    }
}

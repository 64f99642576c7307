namespace DebugData.Parser.Service
{
    [System.Serializable]
    internal class ParsingDbData
    {
        /// <summary>
        /// These reference members start null, so a consumer must check them before use; Index
        /// defaults to zero.
        /// </summary>
        internal string DebugFolder { get; set; } = null;
        internal string DevTraceFolder { get; set; } = null;
        internal System.Int32 Index { get; set; }
        internal System.Collections.Generic.List<long> ContextIds { get; set; } = null;
    }
}

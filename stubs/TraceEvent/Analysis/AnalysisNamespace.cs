// Stand-in: the TraceEvent package's Microsoft.Diagnostics.Tracing.Analysis namespace, which 020 names in a
// using directive but takes no type from; this empty class only makes the namespace exist.
namespace Microsoft.Diagnostics.Tracing.Analysis
{
    internal static class AnalysisNamespace
    {
    }
}

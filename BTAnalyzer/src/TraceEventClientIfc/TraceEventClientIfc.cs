// IBTAnalyzerConfig names this namespace in a using directive but takes no type from it; declaring it
// lets that directive resolve.
namespace TraceEventClientIfc
{
}

using ValvoTix.TraceParser.Net.Api.Service.Data.Top;

namespace ValvoTix.TraceParser.Net.Api.Service.Top
{
    /// <summary>
    /// Top binding of the generic service. It adds no members of its own.
    /// </summary>
    public interface ITopTraceParserService : ITraceParserService<TopBinaryTraceData, TopFileTraceData>
    {
    }
}

using ValvoTix.TraceParser.Net.Api.Service.Data.WiFi;

namespace ValvoTix.TraceParser.Net.Api.Service.WiFi
{
    /// <summary>
    /// WiFi binding of the generic service. It adds no members of its own.
    /// </summary>
    public interface IWiFiTraceParserService : ITraceParserService<WiFiBinaryTraceData, WiFiFileTraceData>
    {
    }
}

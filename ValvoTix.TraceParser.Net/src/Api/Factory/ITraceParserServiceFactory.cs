using ValvoTix.TraceParser.Net.Api.Service.Top;
using ValvoTix.TraceParser.Net.Api.Service.WiFi;

namespace ValvoTix.TraceParser.Net.Api.Factory
{
    /// <summary>
    /// Hands out the WiFi and Top trace parser services.
    /// </summary>
    public interface ITraceParserServiceFactory
    {
        IWiFiTraceParserService GetWiFiTraceParserService();

        ITopTraceParserService GetTopTraceParserService();
    }
}

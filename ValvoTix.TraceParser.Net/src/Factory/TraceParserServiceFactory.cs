using ValvoTix.TraceParser.Net.Api.Factory;
using ValvoTix.TraceParser.Net.Api.Service.Top;
using ValvoTix.TraceParser.Net.Api.Service.WiFi;
using ValvoTix.TraceParser.Net.Imp.Service.Top;
using ValvoTix.TraceParser.Net.Imp.Service.WiFi;

namespace ValvoTix.TraceParser.Net.Imp.Factory
{
    /// <summary>
    /// Entry point to the internal WiFi and Top services; instances are made only through
    /// CreateNew, and each Get call returns a new service.
    /// </summary>
    public class TraceParserServiceFactory : ITraceParserServiceFactory
    {
        internal TraceParserServiceFactory()
        {
        }

        public static ITraceParserServiceFactory CreateNew()
        {
            return new TraceParserServiceFactory();
        }

        public IWiFiTraceParserService GetWiFiTraceParserService()
        {
            return new WiFiTraceParserService();
        }

        public ITopTraceParserService GetTopTraceParserService()
        {
            return new TopTraceParserService();
        }
    }
}

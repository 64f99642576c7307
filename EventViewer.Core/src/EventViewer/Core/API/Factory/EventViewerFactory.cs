/*
 * Entry point for callers: CreateNew returns a factory, because its constructor is internal, and
 * each GetWiFiEventViewerService call returns a new WiFiEventViewerService.
 */
using EventViewer.Core.API.Service.WiFi;
using EventViewer.Core.Imp.Parser.WiFi.Service;

namespace EventViewer.Core.API.Factory
{
    public class EventViewerFactory : IEventViewerFactory
    {
        internal EventViewerFactory() {}

        public static IEventViewerFactory CreateNew()
        {
            return new EventViewerFactory();
        }

        public IWiFiEventViewerService GetWiFiEventViewerService()
        {
            return new WiFiEventViewerService();
        }
    }
}

/*
 * Public contract that hands out the WiFi event viewer service.
 */
using EventViewer.Core.API.Service.WiFi;

namespace EventViewer.Core.API.Factory
{
    public interface IEventViewerFactory
    {
        IWiFiEventViewerService GetWiFiEventViewerService();
    }
}

/*
 * Public contract: given an event viewer file, return a FileInfo.
 */
using System.IO;

namespace EventViewer.Core.API.Service.WiFi
{
    public interface IWiFiEventViewerService
    {
        FileInfo ParseEventViewerFile(FileInfo eventViewerFile);
    }
}

/*
 * Contract for getting the three artifact download services, one for each kind of request data.
 */
namespace Artifactory.Core.API.Factory;

using Service.Bt;
using Service.Fseq;
using Service.WiFi;

public interface IArtifactoryServiceFactory
{
    IBtArtifactoryService GetBtArtifactoryService();

    IWiFiArtifactoryService GetWifiArtifactoryService();

    IFseqArtifactoryService GetFseqArtifactoryService();
}

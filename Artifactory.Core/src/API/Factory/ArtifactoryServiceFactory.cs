/*
 * Builds the Bt, WiFi and Fseq artifact download services behind one factory interface. Each
 * getter calls GetServiceDependencies, which creates a new HTTP client factory and passes that
 * same instance to a new connector and a new build finder. Services returned by separate calls
 * therefore share no connection or client state.
 */
namespace Artifactory.Core.API.Factory;

using Service.Bt;
using Service.Fseq;
using Service.WiFi;
using Imp.Service.Build.Finder;
using Imp.Service.Connector;
using Imp.Service.Bt;
using Imp.Service.Http.Factory;
using Imp.Service.Fseq;
using Imp.Service.WiFi;

public class ArtifactoryServiceFactory : IArtifactoryServiceFactory
{
    /// <summary>
    /// This is the public way to get a factory, since the constructor is internal to the assembly.
    /// </summary>
    public static IArtifactoryServiceFactory CreateNew()
    {
        return new ArtifactoryServiceFactory();
    }

    internal ArtifactoryServiceFactory()
    {
    }

    public IBtArtifactoryService GetBtArtifactoryService()
    {
        var (httpClientFactory, artifactoryConnector, buildFinder) = GetServiceDependencies();

        return new BtArtifactoryService(artifactoryConnector, httpClientFactory, buildFinder);
    }

    public IWiFiArtifactoryService GetWifiArtifactoryService()
    {
        var (httpClientFactory, artifactoryConnector, buildFinder) = GetServiceDependencies();

        return new WiFiArtifactoryService(artifactoryConnector, httpClientFactory, buildFinder);
    }

    public IFseqArtifactoryService GetFseqArtifactoryService()
    {
        var (httpClientFactory, artifactoryConnector, buildFinder) = GetServiceDependencies();

        return new FseqArtifactoryService(artifactoryConnector, httpClientFactory, buildFinder);
    }

    /// <summary>
    /// Runs on every getter call and caches nothing, so two calls give two independent dependency
    /// sets.
    /// </summary>
    private (IHttpClientFactory, IArtifactoryConnector, IBuildFinder) GetServiceDependencies()
    {
        var httpClientFactory = new HttpClientFactory();
        var artifactoryConnector = new ArtifactoryConnector(httpClientFactory);
        var buildFinder = new BuildFinder(httpClientFactory);

        return (httpClientFactory, artifactoryConnector, buildFinder);
    }
}

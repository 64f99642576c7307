/*
 * Reuses the whole Wi-Fi download flow unchanged, with its own Connection attribute. The base
 * class reads attributes through GetType(), so the candidates it probes include the one declared
 * on this class.
 */
using Artifactory.Core.API.Service.Data.WiFi;
using Artifactory.Core.API.Service.Fseq;
using Artifactory.Core.API.Service.WiFi;
using Artifactory.Core.Imp.Service.Attributes;
using Artifactory.Core.Imp.Service.Build.Finder;
using Artifactory.Core.Imp.Service.Connector;
using Artifactory.Core.Imp.Service.Http.Factory;
using Artifactory.Core.Imp.Service.WiFi;

namespace Artifactory.Core.Imp.Service.Fseq
{
    [Connection(Url = "https://artifacts.example/artifactory", Repository = "dorvadex_pcpl-fseq-dev-il-local", ApiPrefix = "api", UserName = "svc_artifacts", Password = "<password>")]
    internal class FseqArtifactoryService : WiFiArtifactoryService, IFseqArtifactoryService
    {
        /// <summary>
        /// Passes every collaborator straight to the base and keeps no state of its own.
        /// </summary>
        internal FseqArtifactoryService(IArtifactoryConnector artifactoryConnector, IHttpClientFactory httpClientFactory, IBuildFinder buildFinder) : base(artifactoryConnector, httpClientFactory, buildFinder)
        {
        }
    }
}

/*
 * Builds a new client on every call, with proxying turned off and a Basic Authorization header
 * taken from the connection attribute.
 */
using Artifactory.Core.Imp.Service.Http.Client;
using System.Net;
using System.Net.Http;

namespace Artifactory.Core.Imp.Service.Http.Factory
{
    internal class HttpClientFactory : IHttpClientFactory
    {
        public IHttpClient GetHttpClient(Attributes.ConnectionAttribute connectionAttribute)
        {
            var httpClientHandler = new HttpClientHandler
                                    {
                                        Proxy = null,
                                        UseProxy = false,
                                        DefaultProxyCredentials = CredentialCache.DefaultCredentials
                                    };
            // Passing true makes disposing the client also dispose this handler.
            var client = new HttpClient(httpClientHandler, true);
            // AuthorizationKey is sent verbatim as the Basic credentials, so it must already be
            // encoded the way the scheme expects.
            client.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Basic", connectionAttribute.AuthorizationKey);

            return new HttpClientProxy(client);
        }
    }
}

/*
 * Creates an HTTP client for the given connection endpoint; the caller disposes it after use.
 */
namespace Artifactory.Core.Imp.Service.Http.Factory;

using Artifactory.Core.Imp.Service.Attributes;
using Client;

internal interface IHttpClientFactory
{
    IHttpClient GetHttpClient(ConnectionAttribute connectionAttribute);
}

/*
 * Small disposable HTTP client abstraction; BtArtifactoryService uses only GetStreamAsync, for
 * file downloads.
 */
namespace Artifactory.Core.Imp.Service.Http.Client;

internal interface IHttpClient : IDisposable
{
    Task<TValue?> GetFromJsonAsync<TValue>(Uri requestUri, CancellationToken cancellationToken = default);

    Task<string> GetStringAsync(Uri uri);

    Task<Stream> GetStreamAsync(Uri uri);
}

/*
 * Wraps an HttpClient behind IHttpClient and forwards JSON, string and stream GETs unchanged, so
 * callers depend only on the interface.
 */
using System;
using System.IO;
using System.Net.Http;
using System.Net.Http.Json;
using System.Threading;
using System.Threading.Tasks;

namespace Artifactory.Core.Imp.Service.Http.Client
{
    internal class HttpClientProxy : IHttpClient
    {
        private readonly HttpClient m_Client;

        internal HttpClientProxy(HttpClient httpClient)
        {
            m_Client = httpClient;
        }

        /// <summary>
        /// Get object from json
        /// </summary>
        public Task<TValue> GetFromJsonAsync<TValue>(Uri requestUri, CancellationToken cancellationToken = default)
        {
            // Deserializes with System.Net.Http.Json defaults and throws on a non-success status.
            return m_Client.GetFromJsonAsync<TValue>(requestUri, cancellationToken);
        }

        /// <summary>
        /// Get string
        /// </summary>
        public Task<string> GetStringAsync(Uri uri)
        {
            // Throws HttpRequestException on a non-success status, which TryConnect records as a
            // failed candidate.
            return m_Client.GetStringAsync(uri);
        }

        /// <summary>
        /// Get stream
        /// </summary>
        public Task<Stream> GetStreamAsync(Uri uri)
        {
            return m_Client.GetStreamAsync(uri);
        }

        public void Dispose()
        {
            // Disposing the proxy ends the wrapped client, so each proxy owns its client
            // exclusively.
            m_Client.Dispose();
        }
    }
}

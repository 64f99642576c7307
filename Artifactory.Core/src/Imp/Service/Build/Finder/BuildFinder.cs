/*
 * Runs a property search against the repository and returns the matching artifact addresses. Each
 * address is rewritten from storage-API form to a plain repository path and kept only if it
 * contains the hardware token.
 */
using Artifactory.Core.Imp.Service.Attributes;
using Artifactory.Core.Imp.Service.Build.Data;
using Artifactory.Core.Imp.Service.Http.Client;
using Artifactory.Core.Imp.Service.Http.Factory;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http.Json;
using System.Runtime.CompilerServices;
namespace Artifactory.Core.Imp.Service.Build.Finder
{
    internal class BuildFinder : IBuildFinder
    {
        private static readonly string Storage = "storage";
        private readonly IHttpClientFactory m_HttpClientFactory;

        internal BuildFinder(IHttpClientFactory httpClientFactory)
        {
            m_HttpClientFactory = httpClientFactory;
        }

        /// <summary>
        /// Get all the URL for build paths
        /// </summary>
        public IEnumerable<Url> GetBuildArtifactsPaths(ConnectionAttribute connectionAttribute, string buildFindRequest, string hwToken)
        {
            using var client = m_HttpClientFactory.GetHttpClient(connectionAttribute);

            // The whole response is read here, so the lazy query below only touches the in-memory
            // list after the client is disposed.
            var result = client.GetFromJsonAsync<Result>(new Uri(buildFindRequest)).GetAwaiter().GetResult();
            var filter = connectionAttribute.ApiPrefix + "/" + Storage + "/";

            return result.Results.Where(uri =>
            {
                // Removes every "{ApiPrefix}/storage/" occurrence and changes the shared Url in
                // place. Because Where is lazy, this reruns on each enumeration, but later passes
                // find nothing left to remove.
                uri.Uri = uri.Uri.Replace(filter, string.Empty);
                // Case-insensitive substring match; an empty token matches every path.
                return uri.Uri.IndexOf(hwToken, StringComparison.InvariantCultureIgnoreCase) > -1;
            });
        }
    }
}

/*
 * Picks the first connection candidate whose repository answers the storage API with its own name.
 * An environment variable can point every candidate at one base URL. Each candidate is probed in
 * turn with a fresh client. Error replies, replies without a repo key, or a different repo name
 * move on silently, while thrown exceptions are collected. If no candidate qualifies, an
 * AggregateException holding the collected exceptions is thrown; it is empty when every candidate
 * was only rejected.
 */
using Artifactory.Core.Imp.Service.Attributes;
using Artifactory.Core.Imp.Service.Http.Factory;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Artifactory.Core.Imp.Service.Connector
{
    internal class ArtifactoryConnector : IArtifactoryConnector
    {
        /// <summary>
        /// When set, this base URL replaces the one in every Connection attribute.
        /// </summary>
        internal static readonly string UrlVariable = "ARTIFACTORY_URL";

        private readonly IHttpClientFactory m_HttpClientFactory;

        internal ArtifactoryConnector(IHttpClientFactory clientFactory)
        {
            m_HttpClientFactory = clientFactory;
        }

        /// <summary>
        /// Get valid url from list
        /// </summary>
        public ConnectionAttribute TryConnect(IEnumerable<ConnectionAttribute> connectionAttributes)
        {
            var exceptions = new List<Exception>();
            var url = Environment.GetEnvironmentVariable(UrlVariable);

            foreach (var attribute in connectionAttributes)
            {
                if (!string.IsNullOrEmpty(url))
                {
                    // Trailing slashes are trimmed so the probe address gets a single separator;
                    // this overwrites the candidate's own Url.
                    attribute.Url = url.TrimEnd('/');
                }

                try
                {
                    using var client = m_HttpClientFactory.GetHttpClient(attribute);
                    // Probes {Url}/{ApiPrefix}/storage/{Repository}; a non-success status throws
                    // and is recorded below.
                    var repository = JObject.Parse(client.GetStringAsync(new Uri($"{attribute.Url}/{attribute.ApiPrefix}/storage/{attribute.Repository}")).GetAwaiter().GetResult());
                    if (repository.ContainsKey("errors"))
                    {
                        continue;
                    }

                    if (!repository.ContainsKey("repo"))
                    {
                        continue;
                    }

                    if (repository["repo"].Value<string>() != attribute.Repository)
                    {
                        continue;
                    }

                    return attribute;
                }
                catch (Exception ex)
                {
                    exceptions.Add(ex);
                }
            }

            throw new AggregateException(exceptions);
        }
    }
}

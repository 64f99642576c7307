/*
 * Downloads build archives whose FW_SHA1 property matches a SHA-1 and whose path contains a
 * hardware token, then unpacks them into one flat folder. DownLoadArtifacts serializes callers
 * with a lock, connects once and caches the chosen connection attribute. It then asks the build
 * finder for candidate paths and hands them to DownLoadArtifactsAndExtract. That method recreates
 * the target folder, keeps only paths matching the requested file kinds, and streams each archive
 * in parallel through gzip and tar readers. Failures come back as a result with HasPassed false
 * rather than as an exception.
 */
using Artifactory.Core.API.Service;
using Artifactory.Core.API.Service.Data.ReturnData;
using Artifactory.Core.API.Service.Data.WiFi;
using Artifactory.Core.API.Service.WiFi;
using Artifactory.Core.Imp.Service.Attributes;
using Artifactory.Core.Imp.Service.Build.Data;
using Artifactory.Core.Imp.Service.Build.Finder;
using Artifactory.Core.Imp.Service.Connector;
using Artifactory.Core.Imp.Service.Http.Factory;
using ICSharpCode.SharpZipLib.GZip;
using ICSharpCode.SharpZipLib.Tar;
using Logger.Core.Log;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;
using Types.Extensions.String;

namespace Artifactory.Core.Imp.Service.WiFi
{
    /// <summary>
    /// Default connection candidate; Connect reads attributes via GetType(), so a subclass's own
    /// attribute is read too.
    /// </summary>
    [Connection(Url = "https://artifacts.example/artifactory", Repository = "wcd-binaries-local",ApiPrefix = "api", UserName = "svc_artifacts", Password = "<password>")]
    internal class WiFiArtifactoryService : IWiFiArtifactoryService
    {
        /// <summary>
        /// Wildcard property search:
        /// {Url}/{ApiPrefix}/search/prop?FW_SHA1=*sha*&amp;repos={Repository}. The stars let the
        /// property merely contain the SHA-1.
        /// </summary>
        private static readonly string BuildRequestFormat = "{0}/{1}/search/prop?FW_SHA1=*{2}*&repos={3}";
        /// <summary>
        /// Serializes whole downloads, so the connection is resolved once and two calls never work
        /// on a folder at the same time.
        /// </summary>
        private readonly object m_SyncObject;
        private readonly IArtifactoryConnector m_ArtifactoryConnector;
        private readonly IBuildFinder m_BuildFinder;
        private readonly IHttpClientFactory m_HttpClientFactory;
        /// <summary>
        /// Null until the first successful Connect, then reused for every later download.
        /// </summary>
        private ConnectionAttribute m_ConnectionAttribute;
        
        internal WiFiArtifactoryService(IArtifactoryConnector artifactoryConnector, IHttpClientFactory httpClientFactory, IBuildFinder buildFinder)
        {
            m_SyncObject = new object();
            m_ArtifactoryConnector = artifactoryConnector;
            m_HttpClientFactory = httpClientFactory;
            m_BuildFinder = buildFinder;
        }

        /// <summary>
        /// Downloads artifactory build
        /// </summary>
        public IArtifactoryServiceReturnData DownLoadArtifacts(WiFiArtifactoryDownLoadData artifactoryDownLoadData)
        {
            lock (m_SyncObject)
            {
                try
                {
                    Connect();

                    // The sequence is lazy: Any() and each filter later enumerate it again,
                    // rerunning the finder's per-item rewrite.
                    var buildPaths = GetBuildArtifactsPaths(artifactoryDownLoadData);

                    return buildPaths.Any()
                        ? DownLoadArtifactsAndExtract(buildPaths, artifactoryDownLoadData)
                        : new ArtifactoryServiceReturnData
                          {
                              HasPassed = false,
                              ErrorMessage = $"Could locate any artifacts for sha1 {artifactoryDownLoadData.BuildSha1} and hw {artifactoryDownLoadData.HwToken}"
                          };
                }
                catch (Exception ex)
                {
                    // Exceptions from connecting, searching or the parallel download end here and
                    // become a failed result carrying the exception's message.
                    return new ArtifactoryServiceReturnData
                           {
                               HasPassed = false,
                               ErrorMessage = $"Failed to download data from artifactory, Message:{ex.Message}"
                           };
                }
            }
        }

        private void Connect()
        {
            if (m_ConnectionAttribute != default)
            {
                return;
            }

            // Every Connection attribute on the runtime type is a candidate. TryConnect throws
            // when none qualifies, so the null check below only covers a null coming back.
            var attributes = GetType().GetCustomAttributes<ConnectionAttribute>();
            m_ConnectionAttribute = m_ArtifactoryConnector.TryConnect(attributes);
            if (m_ConnectionAttribute == default)
            {
                throw new Exception("Could not connect to artifactory repository.");
            }
        }

        /// <summary>
        /// Get url for build artifactory
        /// </summary>
        private IEnumerable<Url> GetBuildArtifactsPaths(WiFiArtifactoryDownLoadData artifactoryDownLoadData)
        {
            var attribute = m_ConnectionAttribute;

            // Example: Url U, ApiPrefix api, SHA-1 "ABC1" and repository R give
            // U/api/search/prop?FW_SHA1=*abc1*&repos=R, because the SHA-1 is lowercased first.
            var findRequest = string.Format(BuildRequestFormat, attribute.Url, attribute.ApiPrefix, artifactoryDownLoadData.BuildSha1.ToLower(), attribute.Repository);

            return m_BuildFinder.GetBuildArtifactsPaths(attribute, findRequest, artifactoryDownLoadData.HwToken);
        }

        /// <summary>
        /// Download all artifact in destination directory
        /// </summary>
        private ArtifactoryServiceReturnData DownLoadArtifactsAndExtract(IEnumerable<Url> buildPaths, WiFiArtifactoryDownLoadData artifactoryDownLoadData)
        {
            var attribute = m_ConnectionAttribute;
            // Example: HwToken "hw1" and BuildSha1 "abc1" give DestinationFolder/hw1_abc1.
            var downLoadDir = Path.Combine(artifactoryDownLoadData.DestinationFolder, artifactoryDownLoadData.HwToken + "_" + artifactoryDownLoadData.BuildSha1).AlignPathToLongPath();

            // Deleting first keeps files from an earlier run of the same token and SHA-1 out of
            // the success check at the end.
            if (Directory.Exists(downLoadDir))
            {
                Directory.Delete(downLoadDir, true);
            }

            Directory.CreateDirectory(downLoadDir);

            var urls = new List<Url>();
            // H and YAML files share one identifier list, so enabling either flag pulls in both
            // kinds.
            if (artifactoryDownLoadData.UseHFiles || artifactoryDownLoadData.UseYamlFile)
            {
                // A path qualifies if it contains any identifier, compared case-insensitively.
                urls.AddRange(buildPaths.Where(url => artifactoryDownLoadData.UploadHAndYamlFilesIdentifiers.Any(identifier => url.Uri.IndexOf(identifier, StringComparison.InvariantCultureIgnoreCase) > -1)));
            }

            if (artifactoryDownLoadData.UseElfFiles)
            {
                urls.AddRange(buildPaths.Where(url => url.Uri.IndexOf(artifactoryDownLoadData.UploadElfFilesIdentifier, StringComparison.InvariantCultureIgnoreCase) > -1));
            }

            // Deduplicates by file name only, so a path picked by both filters, or the same
            // archive name in two folders, is fetched once.
            urls = urls.Distinct(Url.UriComparer).ToList();
            if (!urls.Any())
            {
                return new ArtifactoryServiceReturnData { HasPassed = false, ErrorMessage = "Could not download any artifacts, filter list id empty" };
            }

            // One client is shared by all the parallel downloads below and is disposed after they
            // finish.
            var httpClient = m_HttpClientFactory.GetHttpClient(attribute);
            // Parallel.ForEach blocks until every URL is processed and rethrows any download
            // failure as an AggregateException.
            Parallel.ForEach(urls, url =>
                                   {
                                       using var stream = httpClient.GetStreamAsync(new Uri(url.Uri)).GetAwaiter().GetResult();
                                       using var gzipStream = new GZipInputStream(stream);
                                       
                                       // Entry names are decoded as ASCII.
                                       using var tarStream = new TarInputStream(gzipStream, Encoding.ASCII);
                                       
                                       TarEntry entry = null;
                                       while ((entry = tarStream.GetNextEntry()) != null)
                                       {
                                           if (!entry.IsDirectory)
                                           {
                                               try
                                               {
                                                   // Only the file name is kept, which flattens the
                                                   // archive tree. Entries with the same name, within
                                                   // or across archives, overwrite or collide with each
                                                   // other, and a failing write is logged below.
                                                   using var fStream = File.Create(Path.Combine(downLoadDir, Path.GetFileName(entry.Name)));
                                                   tarStream.CopyEntryContents(fStream);
                                               }
                                               catch (Exception ex)
                                               {
                                                   // A failed entry is logged and skipped so the
                                                   // remaining entries still extract.
                                                   ex.ToString().LogError();
                                               }
                                           }
                                       }
                                   });
            httpClient.Dispose();

            var directoryInfo = new DirectoryInfo(downLoadDir);
            // Success needs at least one file directly in the folder; it does not check that every
            // archive extracted.
            return directoryInfo.EnumerateFiles().Any()
                ? new ArtifactoryServiceReturnData { HasPassed = true, DownLoadDirectory = directoryInfo }
                : new ArtifactoryServiceReturnData {HasPassed = false, ErrorMessage = "No files could be extracted from the artifactory compressed files."};
        }
    }
}

/*
 * Finds a Bt build's artifacts in Artifactory by commit hash and hardware token, then downloads
 * them into a local folder. DownLoadArtifacts connects once and asks the build finder for artifact
 * URLs. It first tries the slim layout of loose dev_trace files; if no URL matches, it falls back
 * to a single zip whose dev_trace entries are extracted. The chosen endpoint is cached per
 * instance, and each public call runs under one lock, so requests on the same service never
 * overlap. Failures, including thrown exceptions, come back as a result with HasPassed false
 * rather than as exceptions.
 */
namespace Artifactory.Core.Imp.Service.Bt;

using System.Reflection;
using ICSharpCode.SharpZipLib.Zip;
using API.Service.Bt;
using API.Service.Data.Bt;
using API.Service.Data.ReturnData;
using Attributes;
using Build.Data;
using Build.Finder;
using Connector;
using Http.Factory;
using Types.Extensions.String;

[Connection(Url = "https://artifactory-a.example/artifactory", Repository = "ibt-binaries-ba-local", ApiPrefix = "api", UserName = "svc_build_reader", Password = "<password>")]
[Connection(Url = "https://artifactory-a.example/artifactory", Repository = "ibt-binaries-ba-local", ApiPrefix = "api", UserName = "svc_build_reader", Password = "<password>")]
[Connection(Url = "https://artifactory-b.example/artifactory", Repository = "ibt-binaries-ba-local", ApiPrefix = "api", UserName = "svc_debug_reader", Password = "<password>")]
internal class BtArtifactoryService : IBtArtifactoryService
{
    /// <summary>
    /// Folder name that marks trace artifacts. It is used both in the slim URL pattern and when
    /// filtering zip entries.
    /// </summary>
    private static readonly string DevTraceFilter = "dev_trace";
    /// <summary>
    /// Property search URL. For base U, prefix api, hash ab12 and repository R it gives
    /// "U/api/search/prop?COMMITID=*AB12*&amp;repos=R", where the wildcards match any commit id
    /// that contains the hash.
    /// </summary>
    private static readonly string BuildRequestFormat = "{0}/{1}/search/prop?COMMITID=*{2}*&repos={3}";

    /// <summary>
    /// With HwToken E1 this becomes "/Layout/E/E1/dev_trace/", which is matched case-insensitively
    /// anywhere in an artifact URL.
    /// </summary>
    private static readonly string SlimDevTraceFormat = "/Layout/E/{0}/" + DevTraceFilter + "/";
    private readonly IArtifactoryConnector m_ArtifactoryConnector;
    private readonly IBuildFinder m_BuildFinder;
    private readonly IHttpClientFactory m_HttpClientFactory;
    /// <summary>
    /// Guards the whole download, so the cached endpoint and the shared output folder are used by
    /// one request at a time.
    /// </summary>
    private readonly object m_SyncObject;
    /// <summary>
    /// Null until Connect succeeds; after that the same endpoint is reused for the lifetime of the
    /// instance.
    /// </summary>
    private ConnectionAttribute? m_ConnectionAttribute;

    internal BtArtifactoryService(IArtifactoryConnector artifactoryConnector, IHttpClientFactory httpClientFactory, IBuildFinder buildFinder)
    {
        m_SyncObject = new object();
        m_ArtifactoryConnector = artifactoryConnector;
        m_HttpClientFactory = httpClientFactory;
        m_BuildFinder = buildFinder;
    }

    public IArtifactoryServiceReturnData DownLoadArtifacts(BtArtifactoryDownLoadData artifactoryDownLoadData)
    {
        lock (m_SyncObject)
        {
            try
            {
                Connect();

                var artifactUrls = GetBuildArtifactsPaths(artifactoryDownLoadData);
                // An empty list skips both strategies and reports that nothing was found.
                if (artifactUrls.Any())
                {
                    // The slim result fails only when no URL matches the slim pattern, and only
                    // then does the zip path run.
                    var slimResult = TryDownLoadSlimFormat(artifactUrls, artifactoryDownLoadData);
                    if (slimResult.HasPassed)
                    {
                        return slimResult;
                    }

                    var zipResult = TryDownLoadZip(artifactUrls, artifactoryDownLoadData);
                    if (zipResult.HasPassed)
                    {
                        return zipResult;
                    }

                    // When both strategies fail, the two error texts are joined on separate lines
                    // in the slim result.
                    slimResult.ErrorMessage += Environment.NewLine + zipResult.ErrorMessage;
                    return slimResult;
                }

                return new ArtifactoryServiceReturnData
                {
                    HasPassed = false,
                    ErrorMessage = "Could locate any artifacts for sha1 " + artifactoryDownLoadData.BuildSha1 + " and hw " +
                                   artifactoryDownLoadData.HwToken
                };
            }
            catch (Exception e)
            {
                // Any exception ends here as a failed result carrying only the exception message.
                // This covers a failed connection, a failed download and bad paths.
                return new ArtifactoryServiceReturnData
                {
                    HasPassed = false,
                    ErrorMessage = "Failed to download data from artifactory, Message:" + e.Message
                };
            }
        }
    }

    /// <summary>
    /// Returns at once when an endpoint is already cached. Otherwise it reads the Connection
    /// attributes declared on the runtime type and lets the connector choose one. If none works it
    /// throws, and the caller's catch reports the failure.
    /// </summary>
    private void Connect()
    {
        if (m_ConnectionAttribute != null)
        {
            return;
        }

        var connectionAttributes = GetType().GetCustomAttributes<ConnectionAttribute>();
        m_ConnectionAttribute = m_ArtifactoryConnector.TryConnect(connectionAttributes);

        if (m_ConnectionAttribute == null)
        {
            throw new Exception("Could not connect to artifactory repository.");
        }
    }

    private ArtifactoryServiceReturnData TryDownLoadSlimFormat(IEnumerable<Url> buildPaths, BtArtifactoryDownLoadData artifactoryDownLoadData)
    {
        var slimFormat = string.Format(SlimDevTraceFormat, artifactoryDownLoadData.HwToken);

        var slimResultUrls = buildPaths.Where(uri => uri.Uri.IndexOf(slimFormat, StringComparison.InvariantCultureIgnoreCase) > -1);
        // With no slim URL nothing is downloaded here, so the zip fallback starts from a fresh
        // folder.
        if (!slimResultUrls.Any())
        {
            return new ArtifactoryServiceReturnData
            {
                HasPassed = false,
                ErrorMessage = "Could not locate any artifacts in slim format for sha1 " + artifactoryDownLoadData.BuildSha1 + "."
            };
        }

        // The memory filter is a substring test; header files are matched by their file extension.
        if (!artifactoryDownLoadData.IncludeMemoryFiles)
        {
            slimResultUrls = slimResultUrls.Where(uri => !uri.Uri.Contains(".mem") && !uri.Uri.Contains(".axf"));
        }

        // Unlike the memory filter, this drops only URLs whose extension is exactly ".h", compared
        // case-sensitively.
        if (!artifactoryDownLoadData.IncludeHeaderFiles)
        {
            slimResultUrls = slimResultUrls.Where(uri => Path.GetExtension(uri.Uri) != ".h");
        }

        // Reaching this point counts as success even when the filters removed every URL; in that
        // case the folder is simply empty.
        var downLoadDirInfo = DownLoadArtifacts(slimResultUrls, artifactoryDownLoadData);

        return new ArtifactoryServiceReturnData
        {
            HasPassed = true,
            DownLoadDirectory = downLoadDirInfo
        };
    }

    private ArtifactoryServiceReturnData TryDownLoadZip(IEnumerable<Url> buildPaths, BtArtifactoryDownLoadData artifactoryDownLoadData)
    {
        // Exactly one zip URL is required; having none or several both fail with the same message.
        var zipFileUrls = buildPaths.Where(url => Path.GetExtension(url.Uri) == ".zip").ToList();
        if (zipFileUrls.Count != 1)
        {
            return new ArtifactoryServiceReturnData
            {
                HasPassed = false,
                ErrorMessage = "Could not find any zip files in artifactory for sha1 " + artifactoryDownLoadData.BuildSha1
            };
        }

        var downLoadDir = DownLoadArtifacts(zipFileUrls, artifactoryDownLoadData);
        if (!downLoadDir.EnumerateFiles().Any())
        {
            return new ArtifactoryServiceReturnData
            {
                HasPassed = false,
                ErrorMessage = "Could not download any zip files for sha1 " + artifactoryDownLoadData.BuildSha1
            };
        }

        // The folder was just recreated, so its only file is the downloaded zip.
        var downLoadedZipFile = downLoadDir.GetFiles().First().FullName;
        var downLoadedZipStream = File.OpenRead(downLoadedZipFile);
        using var zipFile = new ZipFile(downLoadedZipStream);

        // Entries are filtered in parallel, but extraction is serialized by the lock on zipFile,
        // because every entry reads from the one underlying file stream.
        Parallel.ForEach(zipFile.Cast<ZipEntry>(), zipEntry =>
        {

            if (!zipEntry.IsFile)
            {
                return;
            }

            // Keeps only files whose immediate parent folder is named dev_trace. For example,
            // "x/dev_trace/a.h" passes, but "dev_trace/sub/a.h" does not.
            if (Path.GetFileName(Path.GetDirectoryName(zipEntry.Name)) != DevTraceFilter)
            {
                return;
            }

            var fileExt = Path.GetExtension(zipEntry.Name);
            // Unlike the slim filter, memory and header files are recognized here by exact
            // extension.
            if (fileExt == ".axf" || fileExt == ".mem")
            {
                if (!artifactoryDownLoadData.IncludeMemoryFiles)
                {
                    return;
                }
            }

            if (fileExt == ".h")
            {
                if (!artifactoryDownLoadData.IncludeHeaderFiles)
                {
                    return;
                }
            }

            lock (zipFile)
            {
                using var zipByteStreamReader = zipFile.GetInputStream(zipEntry);
                // Entries are flattened into the output folder by file name, so equal names from
                // different dev_trace folders overwrite each other.
                using var outFileStream = File.Create(Path.Combine(downLoadDir.FullName, Path.GetFileName(zipEntry.Name)));

                zipByteStreamReader.CopyTo(outFileStream);
            }
        });
        // The read stream is closed before the zip is deleted, which leaves only the extracted
        // files in the folder.
        downLoadedZipStream.Dispose();
        File.Delete(downLoadedZipFile);

        return new ArtifactoryServiceReturnData
        {
            HasPassed = true,
            DownLoadDirectory = downLoadDir
        };
    }

    /// <summary>
    /// Recreates the output folder DestinationFolder/HwToken_BuildSha1 (for example "E1_ab12"),
    /// deleting any earlier contents. It then streams every URL into that folder in parallel
    /// through one HTTP client made from the cached endpoint.
    /// </summary>
    private DirectoryInfo DownLoadArtifacts(IEnumerable<Url> buildPaths, BtArtifactoryDownLoadData artifactoryDownLoadData)
    {
        var connectionAttribute = m_ConnectionAttribute;
        var downLoadDir = Path.Combine(artifactoryDownLoadData.DestinationFolder, artifactoryDownLoadData.HwToken + '_' + artifactoryDownLoadData.BuildSha1).AlignPathToLongPath();
        if (Directory.Exists(downLoadDir))
        {
            Directory.Delete(downLoadDir, true);
        }

        Directory.CreateDirectory(downLoadDir);

        var httpClient = m_HttpClientFactory.GetHttpClient(connectionAttribute);
        Parallel.ForEach(buildPaths.ToList(), url =>
        {
            // Each file is named by the last segment of its URL, so duplicate names overwrite each
            // other.
            var fullFileName = Path.GetFileName(url.Uri);
            var filePath = Path.Combine(downLoadDir, fullFileName).AlignFilePathToLongPath();
            // Blocking on the async call keeps each parallel worker synchronous. A failed download
            // propagates out of Parallel.ForEach and fails the whole request.
            using var inStream = httpClient.GetStreamAsync(new Uri(url.Uri)).GetAwaiter().GetResult();
            using var fileWriter = File.Create(filePath);
            inStream.CopyTo(fileWriter);
        });

        // Disposed only after every parallel download has finished.
        httpClient.Dispose();
        return new DirectoryInfo(downLoadDir);
    }

    private IEnumerable<Url> GetBuildArtifactsPaths(BtArtifactoryDownLoadData artifactoryDownLoadData)
    {
        // Relies on Connect having run first; the null-forgiving operator assumes the cached
        // endpoint is set.
        var connectionAttribute = m_ConnectionAttribute!;
        // The hash is upper-cased for the search, while the hardware token is passed to the finder
        // separately.
        var findRequest = string.Format(BuildRequestFormat, connectionAttribute.Url, connectionAttribute.ApiPrefix, artifactoryDownLoadData.BuildSha1.ToUpper(), connectionAttribute.Repository);

        return m_BuildFinder.GetBuildArtifactsPaths(connectionAttribute, findRequest, artifactoryDownLoadData.HwToken);
    }
}

// Stand-in for the Artifactory REST server (not the real product): a small HTTP server on
// 127.0.0.1 that serves the artifacts of one folder and answers the three requests that
// 001 (Artifactory.Core) makes: repository storage info, property search and file download.
//
// Folder layout: <root>/<repository>/<path of the artifact>. The properties of an artifact sit
// beside it in "<artifact>.properties", one "key=value" line each.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.Json;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

namespace Artifactory.Stub
{
    public sealed class ArtifactoryServer : IDisposable
    {
        private const string PropertiesExtension = ".properties";
        private const string StoragePrefix = "api/storage/";
        private const string SearchPath = "api/search/prop";

        private readonly string m_Root;
        private readonly HttpListener m_Listener;

        public ArtifactoryServer(string rootFolder, int port)
        {
            m_Root = Path.GetFullPath(rootFolder);
            BaseUrl = $"http://127.0.0.1:{port}/artifactory";
            m_Listener = new HttpListener();
            m_Listener.Prefixes.Add(BaseUrl + "/");
        }

        /// <summary>
        /// The base URL a client is pointed at (the Url of its Connection attributes).
        /// </summary>
        public string BaseUrl { get; }

        public void Start()
        {
            m_Listener.Start();
            Task.Run(ServeAsync);
        }

        public void Dispose()
        {
            m_Listener.Close();
        }

        private async Task ServeAsync()
        {
            while (m_Listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = await m_Listener.GetContextAsync();
                }
                catch (Exception) when (!m_Listener.IsListening)
                {
                    return;
                }

                _ = Task.Run(() => Answer(context));
            }
        }

        private void Answer(HttpListenerContext context)
        {
            var response = context.Response;
            try
            {
                var path = Uri.UnescapeDataString(context.Request.Url.AbsolutePath).Substring(new Uri(BaseUrl).AbsolutePath.Length).TrimStart('/');
                // Any Basic header whose decoded text holds a colon passes here; no user or
                // password is checked, unlike Artifactory, which verifies the credentials.
                if (!HasBasicAuth(context.Request))
                {
                    WriteError(response, 401, "Authentication is required");
                }
                else if (path.StartsWith(StoragePrefix, StringComparison.Ordinal))
                {
                    AnswerStorage(response, path.Substring(StoragePrefix.Length).Trim('/'));
                }
                else if (path == SearchPath)
                {
                    AnswerSearch(context.Request, response);
                }
                else
                {
                    AnswerDownload(response, path);
                }
            }
            catch (Exception ex)
            {
                WriteError(response, 500, ex.Message);
            }
            finally
            {
                response.Close();
            }
        }

        private static bool HasBasicAuth(HttpListenerRequest request)
        {
            var header = request.Headers["Authorization"];
            if (header == null || !header.StartsWith("Basic ", StringComparison.Ordinal))
            {
                return false;
            }

            try
            {
                return Encoding.Latin1.GetString(Convert.FromBase64String(header.Substring(6).Trim())).Contains(':');
            }
            catch (FormatException)
            {
                return false;
            }
        }

        /// <summary>
        /// GET api/storage/{repo}: the repository's info, or a 404 with an "errors" list.
        /// </summary>
        private void AnswerStorage(HttpListenerResponse response, string item)
        {
            var repository = item.Split('/')[0];
            var fullPath = Path.Combine(m_Root, item);
            if (repository.Length == 0 || !(Directory.Exists(fullPath) || File.Exists(fullPath)))
            {
                WriteError(response, 404, $"Unable to find item {item}");
                return;
            }

            var itemPath = "/" + item.Substring(repository.Length).TrimStart('/');
            // Only repo, path and uri are returned here, while Artifactory's storage info also
            // carries fields such as created and children.
            WriteJson(response, 200, new Dictionary<string, object> { ["repo"] = repository, ["path"] = itemPath, ["uri"] = $"{BaseUrl}/{StoragePrefix}{item}" });
        }

        /// <summary>
        /// GET api/search/prop?key=pattern&amp;repos=a,b: every artifact whose properties match all
        /// the given keys. A pattern may hold * and ? wildcards; values match case-sensitively.
        /// </summary>
        private void AnswerSearch(HttpListenerRequest request, HttpListenerResponse response)
        {
            var query = request.QueryString;
            var filters = query.AllKeys.Where(key => key != null && key != "repos")
                               .ToDictionary(key => key, key => WildcardToRegex(query[key]));
            var repositories = query["repos"] != null
                ? query["repos"].Split(',', StringSplitOptions.RemoveEmptyEntries)
                : Directory.Exists(m_Root) ? Directory.GetDirectories(m_Root).Select(Path.GetFileName).ToArray() : Array.Empty<string>();

            var results = new List<Dictionary<string, string>>();
            foreach (var repository in repositories)
            {
                var repositoryDir = Path.Combine(m_Root, repository);
                if (!Directory.Exists(repositoryDir))
                {
                    continue;
                }

                foreach (var file in Directory.EnumerateFiles(repositoryDir, "*", SearchOption.AllDirectories).OrderBy(f => f, StringComparer.Ordinal))
                {
                    if (file.EndsWith(PropertiesExtension, StringComparison.Ordinal))
                    {
                        continue;
                    }

                    var properties = ReadProperties(file);
                    if (filters.All(filter => properties.Any(property => property.Key == filter.Key && filter.Value.IsMatch(property.Value))))
                    {
                        var relativePath = Path.GetRelativePath(repositoryDir, file).Replace(Path.DirectorySeparatorChar, '/');
                        results.Add(new Dictionary<string, string> { ["uri"] = $"{BaseUrl}/{StoragePrefix}{repository}/{relativePath}" });
                    }
                }
            }

            WriteJson(response, 200, new Dictionary<string, object> { ["results"] = results });
        }

        /// <summary>
        /// GET {repo}/{path}: the artifact's bytes.
        /// </summary>
        private void AnswerDownload(HttpListenerResponse response, string path)
        {
            var file = Path.Combine(m_Root, path);
            if (path.Length == 0 || path.EndsWith(PropertiesExtension, StringComparison.Ordinal) || !File.Exists(file))
            {
                WriteError(response, 404, $"Could not find resource {path}");
                return;
            }

            var bytes = File.ReadAllBytes(file);
            response.StatusCode = 200;
            response.ContentType = "application/octet-stream";
            response.ContentLength64 = bytes.Length;
            response.OutputStream.Write(bytes, 0, bytes.Length);
        }

        private static List<KeyValuePair<string, string>> ReadProperties(string file)
        {
            var propertiesFile = file + PropertiesExtension;
            if (!File.Exists(propertiesFile))
            {
                return new List<KeyValuePair<string, string>>();
            }

            return File.ReadAllLines(propertiesFile)
                       .Select(line => line.Split('=', 2))
                       .Where(parts => parts.Length == 2)
                       .Select(parts => new KeyValuePair<string, string>(parts[0].Trim(), parts[1].Trim()))
                       .ToList();
        }

        private static Regex WildcardToRegex(string pattern)
        {
            return new Regex("^" + Regex.Escape(pattern ?? string.Empty).Replace(@"\*", ".*").Replace(@"\?", ".") + "$");
        }

        private static void WriteError(HttpListenerResponse response, int status, string message)
        {
            var errors = new[] { new Dictionary<string, object> { ["status"] = status, ["message"] = message } };
            WriteJson(response, status, new Dictionary<string, object> { ["errors"] = errors });
        }

        private static void WriteJson(HttpListenerResponse response, int status, object body)
        {
            var bytes = JsonSerializer.SerializeToUtf8Bytes(body);
            response.StatusCode = status;
            response.ContentType = "application/json";
            response.ContentLength64 = bytes.Length;
            response.OutputStream.Write(bytes, 0, bytes.Length);
        }
    }
}

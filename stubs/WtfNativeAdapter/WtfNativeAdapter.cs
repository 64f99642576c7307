// Stand-in for the plug-in host's native runtime (wtf.net.adapter: actor system, broker, HTTP
// gateway), which cannot be had here. 037's WtfNativeProxy and NativeActorProxy call it through
// handles, as they would call the native library. It keeps every actor in this process: the
// gateway serves HTTP on 127.0.0.1 at the configured "gateway" port and routes
// {prefix_api}{service}/{endpoint} to the actor's callback, a call by service name goes to the
// same callbacks, and a published event is handed to every subscriber of its channel on the thread
// pool. A typed body reaches the callback as UTF-8 text; one with no content type (raw bytes) or a
// multipart upload as one char per byte (Latin-1), so the service gets the very bytes back.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;

namespace Wtf.Net.Adapter
{
    /// <summary>
    /// One endpoint or channel callback: gets the request text, gives back whether it passed and
    /// its result or error text.
    /// </summary>
    public delegate bool WtfCallBack(string data, out string result);

    public static class WtfNativeAdapter
    {
        private static readonly ConcurrentDictionary<IntPtr, WtfRuntime> Runtimes =
            new ConcurrentDictionary<IntPtr, WtfRuntime>();

        private static long s_LastHandle;

        /// <summary>
        /// Reads the runtime configuration file and starts the gateway; returns 0 on failure.
        /// </summary>
        public static IntPtr StartWtf(string configFilePath)
        {
            try
            {
                var runtime = new WtfRuntime(JObject.Parse(File.ReadAllText(configFilePath)));
                var handle = new IntPtr(System.Threading.Interlocked.Increment(ref s_LastHandle));
                Runtimes[handle] = runtime;
                return handle;
            }
            catch (Exception ex)
            {
                Log(IntPtr.Zero, "ERROR", $"Cannot start wtf with {configFilePath}: {ex.Message}");
                return IntPtr.Zero;
            }
        }

        public static void StopWtf(IntPtr handle)
        {
            if (Runtimes.TryRemove(handle, out var runtime)) runtime.Stop();
        }

        public static void Log(IntPtr handle, string level, string message) =>
            Console.WriteLine($"{DateTime.Now:HH:mm:ss.fff} [{level}] {message}");

        public static bool RegisterActor(IntPtr handle, string actorName, IDictionary<string, WtfCallBack> endPoints)
            => Runtimes.TryGetValue(handle, out var runtime) && runtime.Actors.TryAdd(actorName, endPoints);

        /// <summary>
        /// Removes the actor's endpoints and its subscriptions.
        /// </summary>
        public static void UnregisterActor(IntPtr handle, string actorName)
        {
            if (!Runtimes.TryGetValue(handle, out var runtime)) return;
            runtime.Actors.TryRemove(actorName, out _);
            lock (runtime.Subscriptions) runtime.Subscriptions.RemoveAll(s => s.Item1 == actorName);
        }

        public static void Subscribe(IntPtr handle, string actorName, string channelName, WtfCallBack callBack)
        {
            if (!Runtimes.TryGetValue(handle, out var runtime)) return;
            lock (runtime.Subscriptions) runtime.Subscriptions.Add(Tuple.Create(actorName, channelName, callBack));
        }

        public static void Unsubscribe(IntPtr handle, string actorName, string channelName)
        {
            if (!Runtimes.TryGetValue(handle, out var runtime)) return;
            lock (runtime.Subscriptions)
                runtime.Subscriptions.RemoveAll(s => s.Item1 == actorName && s.Item2 == channelName);
        }

        /// <summary>
        /// Hands the data to every subscriber of the channel on the thread pool and returns at once;
        /// each subscriber gets the events of a channel one at a time, in the order they were published.
        /// </summary>
        public static void Publish(IntPtr handle, string channelName, string data)
        {
            if (!Runtimes.TryGetValue(handle, out var runtime)) return;
            List<Tuple<string, string, WtfCallBack>> subscribers;
            lock (runtime.Subscriptions)
                subscribers = runtime.Subscriptions.Where(s => s.Item2 == channelName).ToList();
            foreach (var subscriber in subscribers)
                lock (Deliveries)
                    Deliveries[subscriber] = (Deliveries.TryGetValue(subscriber, out var last) ? last : Task.CompletedTask)
                        .ContinueWith(_ =>
                        {
                            if (!subscriber.Item3(data, out var error))
                                Log(handle, "ERROR", $"{subscriber.Item1} failed on event {channelName}: {error}");
                        }, TaskScheduler.Default);
        }

        /// <summary>
        /// The last delivery queued for each subscription, which the next event waits for.
        /// </summary>
        private static readonly Dictionary<object, Task> Deliveries = new Dictionary<object, Task>(ReferenceEqualityComparer.Instance);

        /// <summary>
        /// Every actor lives in this process, so a name is either registered now or not at all.
        /// </summary>
        public static bool ResolveActor(IntPtr handle, string actorName) =>
            Runtimes.TryGetValue(handle, out var runtime) && runtime.Actors.ContainsKey(actorName);

        public static bool CallActor(IntPtr handle, string actorName, string endPointUrl, string data,
            TimeSpan timeOut, out string result)
        {
            if (!Runtimes.TryGetValue(handle, out var runtime))
            {
                result = "Wtf is not running.";
                return false;
            }

            return runtime.Call(actorName, endPointUrl, data, timeOut, out result) == HttpStatusCode.OK;
        }

        private sealed class WtfRuntime
        {
            internal readonly ConcurrentDictionary<string, IDictionary<string, WtfCallBack>> Actors =
                new ConcurrentDictionary<string, IDictionary<string, WtfCallBack>>();

            internal readonly List<Tuple<string, string, WtfCallBack>> Subscriptions =
                new List<Tuple<string, string, WtfCallBack>>();

            private readonly HttpListener m_Listener = new HttpListener();
            private readonly string m_PrefixApi;
            private readonly TimeSpan m_BusResponseTimeOut;

            internal WtfRuntime(JObject configuration)
            {
                var gateway = configuration["gateway"];
                m_PrefixApi = "/" + ((string)gateway?["prefix_api"] ?? "").Trim('/') + "/";
                if (m_PrefixApi == "//") m_PrefixApi = "/";
                m_BusResponseTimeOut = TimeSpan.FromSeconds(
                    int.TryParse((string)gateway?["bus_resp_timeout_sec"], out var seconds) ? seconds : 30);
                m_Listener.Prefixes.Add($"http://127.0.0.1:{(string)gateway?["port"]}/");
                // Callers in the product name the gateway as localhost (e.g. the BT collector URL).
                m_Listener.Prefixes.Add($"http://localhost:{(string)gateway?["port"]}/");
                m_Listener.Start();
                Task.Run(ServeAsync);
            }

            internal void Stop()
            {
                m_Listener.Close();
                Actors.Clear();
                lock (Subscriptions) Subscriptions.Clear();
            }

            internal HttpStatusCode Call(string actorName, string endPointUrl, string data, TimeSpan timeOut,
                out string result)
            {
                if (!Actors.TryGetValue(actorName ?? "", out var endPoints))
                {
                    result = $"Unknown service {actorName}.";
                    return HttpStatusCode.NotFound;
                }

                if (!endPoints.TryGetValue(endPointUrl ?? "", out var callBack))
                {
                    result = $"Unknown endpoint {endPointUrl} of service {actorName}.";
                    return HttpStatusCode.NotFound;
                }

                var call = Task.Run(() => (callBack(data, out var text), text));
                if (!call.Wait(timeOut))
                {
                    result = $"{actorName}/{endPointUrl} did not answer within {timeOut}.";
                    return HttpStatusCode.GatewayTimeout;
                }

                result = call.Result.text;
                return call.Result.Item1 ? HttpStatusCode.OK : HttpStatusCode.InternalServerError;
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
                    catch (Exception)
                    {
                        return;
                    }

                    _ = Task.Run(() => Answer(context));
                }
            }

            private void Answer(HttpListenerContext context)
            {
                try
                {
                    string result;
                    HttpStatusCode status;
                    var path = Uri.UnescapeDataString(context.Request.Url.AbsolutePath);
                    var route = path.StartsWith(m_PrefixApi) ? path.Substring(m_PrefixApi.Length).Split(new[] { '/' }, 2) : null;
                    if (route == null || route.Length < 2)
                    {
                        status = HttpStatusCode.NotFound;
                        result = $"No service endpoint at {path}.";
                    }
                    else
                    {
                        string body;
                        var binary = string.IsNullOrEmpty(context.Request.ContentType) || context.Request.ContentType.StartsWith("multipart/");
                        using (var reader = new StreamReader(context.Request.InputStream, binary ? Encoding.Latin1 : Encoding.UTF8, !binary))
                            body = reader.ReadToEnd();
                        status = Call(route[0], route[1], body, m_BusResponseTimeOut, out result);
                    }

                    var bytes = Encoding.UTF8.GetBytes(result ?? "");
                    context.Response.StatusCode = (int)status;
                    context.Response.ContentType = "application/json; charset=utf-8";
                    context.Response.ContentLength64 = bytes.Length;
                    context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                    context.Response.Close();
                }
                catch (Exception ex)
                {
                    Log(IntPtr.Zero, "ERROR", $"Gateway: {ex.Message}");
                    context.Response.Abort();
                }
            }
        }
    }
}

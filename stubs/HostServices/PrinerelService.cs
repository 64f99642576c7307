// Stand-in for the wider product's "prinerel" service, as the tray app (032 syrelia) calls it: a dump
// (commands/dump) writes a new logs folder under logs/ in the host's working directory, and
// set_event_description stores a report's description in a logs folder. Dumps also holds the state
// that the "actors" and "deployer" stand-ins read.
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using WtfPlugin.Net.Api.Service;
using WtfPlugin.Net.Api.Service.Attributes;
using WtfPlugin.Net.Api.Service.Context;

namespace HostServices
{
    [ServiceBinding("prinerel")]
    internal class PrinerelService : IWtfService
    {
        internal PrinerelService()
        {
        }

        public void OnServiceBind(IServiceContext serviceContext)
        {
        }

        public void Dispose()
        {
        }

        /// <summary>
        /// Starts a dump (GET, or POST with the reason as the body) unless one is running. Success is
        /// {"result":"true","message":"OK"}, as 020's WRTAPI checks it (the tray app reads result as a bool).
        /// </summary>
        [ServiceEndPointUrl("commands/dump")]
        internal object Dump(string request)
        {
            return Dumps.Start(string.IsNullOrEmpty(request) ? "request" : request)
                ? new { result = "true", message = "OK" }
                : (object)new { result = false, message = "A dump is already in progress." };
        }

        /// <summary>
        /// {"logs_name": folder, "data": description} is written to event_description.json in that
        /// folder, which must be there.
        /// </summary>
        [ServiceEndPointUrl("set_event_description")]
        internal object SetEventDescription(JObject request)
        {
            var folder = (string)request["logs_name"];
            if (string.IsNullOrEmpty(folder) || !Directory.Exists(folder))
                return new { result = false, message = $"No logs folder {folder}." };
            File.WriteAllText(Path.Combine(folder, "event_description.json"), request.ToString());
            return new { result = true, message = "Event description stored." };
        }
    }

    /// <summary>
    /// The dumps: each is a folder logs/yyyyMMdd_HHmmss_fff with dump.json (reason, time, the host
    /// process) and a copy of the host's *.log files; one at a time.
    /// </summary>
    internal static class Dumps
    {
        private static readonly object s_Lock = new object();
        private static Task s_Running = Task.CompletedTask;

        internal static string LogsRoot => Path.GetFullPath("logs");

        internal static bool InProgress => !s_Running.IsCompleted;

        internal static string LatestFolder =>
            Directory.Exists(LogsRoot) ? Directory.GetDirectories(LogsRoot).OrderBy(d => d).LastOrDefault() : null;

        internal static bool Start(string reason)
        {
            lock (s_Lock)
            {
                if (InProgress) return false;
                s_Running = Task.Run(() => Write(reason));
                return true;
            }
        }

        private static void Write(string reason)
        {
            var folder = Path.Combine(LogsRoot, DateTime.Now.ToString("yyyyMMdd_HHmmss_fff"));
            Directory.CreateDirectory(folder);
            using (var process = Process.GetCurrentProcess())
                File.WriteAllText(Path.Combine(folder, "dump.json"), new JObject
                {
                    ["reason"] = reason,
                    ["time"] = DateTime.Now,
                    ["process"] = process.ProcessName,
                    ["pid"] = process.Id,
                    ["threads"] = process.Threads.Count,
                    ["working_set"] = process.WorkingSet64
                }.ToString());
            foreach (var log in Directory.GetFiles(".", "*.log"))
                File.Copy(log, Path.Combine(folder, Path.GetFileName(log)));
        }
    }
}

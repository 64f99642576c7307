/*
 * Starts a Windows tray application. Main picks a configuration file path, and CreateContext reads
 * a gateway address from that file. CreateContext then wires the request handler, HTTP client and
 * window-event handler into a context built by the factory, and Application.Run drives that
 * context. Any exception escaping the run is printed and ends the process with exit code 1.
 */
using System;
using System.IO;
using System.Net.Http;
using System.Windows.Forms;

using Newtonsoft.Json;
using syrelia.AppContext.PRINEREL;
using syrelia.AppContext.PRINEREL.SensingHID;
using syrelia.WinEvents;

using WebRemoteTyper.lib.win;

namespace syrelia
{
    static class Program
    {
        /// <summary>
        /// syrelia [configuration file]: the gateway address is read from the file given, else from
        /// syrelia.json beside the program.
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            // Only the first argument is used, and any further arguments are ignored.
            ExecuteSafeAndExitOnError(() => Application.Run(CreateContext(
                args.Length > 0 ? args[0] : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "syrelia.json"))));
        }

        /// <summary>
        /// Builds what the tray context needs, for the gateway address in the configuration file,
        /// and gets the context from the factory.
        /// </summary>
        internal static SystrayApplicationContext CreateContext(string config_file_path)
        {
            var handleR = new HandleRequest(GetURIPrefix(config_file_path));
            // One request handler, one client and one event handler are each passed both to the
            // factory and to PowerStateManager, so both share the same instances.
            var httpClient = new HttpClient();
            var winEventsHandler = new WindowsEventsHandler();
            return new SystrayContextFactory().GetSystrayContext("syrelia", handleR, new PopupForm(), new HIDPopupForm(),
                httpClient, winEventsHandler, new HotKeysManager(), true, true,
                new PowerStateManager(handleR, httpClient, winEventsHandler), new SensingHIDManager());
        }

        static string GetURIPrefix(string config_file_path)
        {
            // If opening, reading or parsing fails, the empty catch leaves this empty string as
            // the result.
            var uri_prefix_default = "";
            try {
                using (StreamReader r = new StreamReader(config_file_path))
                {
                    var json_string = r.ReadToEnd();
                    dynamic d = JsonConvert.DeserializeObject(json_string);
                    string port = d["port"];
                    // Joins url_prefix_, then port, then uri_prefix_ in that order; for example
                    // "a", "8080" and "/b" give "a8080/b".
                    uri_prefix_default = d["url_prefix_"] + port + d["uri_prefix_"];
                }
            }
            catch (Exception) 
            {}
            return uri_prefix_default;
        }

        static void ExecuteSafeAndExitOnError(Action action)
        {
            try
            {   
                action();
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
                Environment.Exit(1);
            }            
        }
    }
}

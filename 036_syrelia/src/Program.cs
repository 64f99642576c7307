using System;
using System.IO;

using Newtonsoft.Json;

using WebRemoteTyper.lib.win;

namespace syrelia
{
    static class Program
    {
        static string GetURIPrefix(string config_file_path)
        {
            var uri_prefix_default = "";
            try {
                using (StreamReader r = new StreamReader(config_file_path))
                {
                    var json_string = r.ReadToEnd();
                    dynamic d = JsonConvert.DeserializeObject(json_string);
                    string port = d["port"];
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

/*
 * Sends a dump request to a local REST service when an analyzer fires in realtime mode, and only
 * logs in any other mode. The folder name becomes the dump reason. Null names or names under five
 * characters are replaced by the analyzer name, names starting with 60 are kept, and the rest get
 * the 6051_ prefix. The reason is cut to 30 characters. Non-OK replies and exceptions are logged,
 * never thrown to the caller.
 */
using System;
using Newtonsoft.Json;
using RestSharp;
using TrinityContext;

namespace BTAnalyzer
{
    public class DumpRequest
    {
        public string reason { get; set; }
        public string description { get; set; }
    }

    public class DumpResponse
    {
        public string result { get; set; }
        public string message { get; set; }
    }
    public class WRTAPI
    {
        private IServiceContext m_ServiceContext = null;
        static readonly int REASON_MAX_SIZE = 30;

        public WRTAPI(IServiceContext serviceContext)
        {
            m_ServiceContext = serviceContext;
        }
        public void SendDumpCommand(string actionInfo, string analyzerName, string PRINERELFolderName, bool realtime)
        {
            m_ServiceContext.Logger.Debug("WRTAPI.SendDumpCommand: " + analyzerName + " info: " + actionInfo);

            if (!realtime)
            {
                m_ServiceContext.Logger.Debug("WRTAPI.SendDumpCommand: " + analyzerName + " PRINERELFolderName: " + PRINERELFolderName + " NOT realtime - will NOT send DUMP");
                return;
            }
            m_ServiceContext.Logger.Debug("WRTAPI.SendDumpCommand: " + analyzerName + " PRINERELFolderName: " + PRINERELFolderName + " Sending DUMP and Collect Rest API call to PRINEREL2G");

            try
            {
                // if no PRINERELFolder exists, then we use the Analyzer name
                if ((PRINERELFolderName == null) || ((PRINERELFolderName != null) && (PRINERELFolderName.Length < 5)))
                {
                    PRINERELFolderName = analyzerName; // use the analyzer name
                }

                var client = new RestClient("http://localhost:8082");
                var request = new RestRequest("api/prinerel/commands/dump", Method.POST);
                DumpRequest dump = new DumpRequest();

                // If no location presets - use the analyzer name
                if (PRINERELFolderName == null)
                {
                    dump.reason = $"6051_{analyzerName}";
                }
                else
                {
                    // If we are in a preset defined folder name then just use it
                    if (PRINERELFolderName.StartsWith("60"))
                        dump.reason = PRINERELFolderName ?? "";
                    else
                        dump.reason = $"6051_{PRINERELFolderName}";
                }
                // PRINEREL only process the first 30 chars as reason is turned into a Folder name
                if (dump.reason.Length > REASON_MAX_SIZE)
                {
                    // For example, 6051_ plus a 30-character name is 35 characters, and only the
                    // first 30 are kept.
                    dump.reason = dump.reason.Substring(0, REASON_MAX_SIZE);
                }
                dump.description = actionInfo;
                string jsonString = JsonConvert.SerializeObject(dump);

                // The JSON body is sent with a text/plain content type.
                request.AddParameter("text/plain", jsonString, ParameterType.RequestBody);
                IRestResponse response = client.Execute(request);
                
                if (response.StatusCode == System.Net.HttpStatusCode.OK)
                {
                    DumpResponse r = JsonConvert.DeserializeObject<DumpResponse>(response.Content);
                    // Success requires HTTP 200 and a body whose result is "true" and message is
                    // "OK"; anything else is logged with the raw response.
                    if (r.result == "true" && r.message == "OK")
                    {
                        m_ServiceContext.Logger.Debug("WRTAPI.SendDumpCommand Successfull");
                    }
                    else
                    {
                        m_ServiceContext.Logger.Debug("WRTAPI.SendDumpCommand Failed: " + response.Content);
                    }
                }
                else
                {
                    m_ServiceContext.Logger.Debug("WRTAPI.SendDumpCommand Failed: " + response.Content);
                }
            }
            catch (Exception e)
            {
                m_ServiceContext.Logger.Debug("WRTAPI.SendDumpCommand: Exception caught during PRINEREL2G Dump " + e);
            }
        }
    }
}

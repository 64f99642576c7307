// Stand-in for the wider product's "db" service, which the plug-ins call by name through the host
// (get of a key: 031 temp_output_path, 028 system_info and others). It is a plug-in of the Wtf host
// like any other and keeps its keys in db.json in the host's working directory.
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using WtfPlugin.Net.Api.Service;
using WtfPlugin.Net.Api.Service.Attributes;
using WtfPlugin.Net.Api.Service.Context;

namespace HostServices
{
    [ServiceBinding("db")]
    internal class DbService : IWtfService
    {
        internal const string DbFileName = "db.json";

        internal DbService()
        {
        }

        public void OnServiceBind(IServiceContext serviceContext)
        {
        }

        public void Dispose()
        {
        }

        /// <summary>
        /// {"key": name} gives the stored value: a string as plain text, anything else as JSON. A
        /// key that is not stored is an error.
        /// </summary>
        [ServiceEndPointUrl("get")]
        internal string Get(JObject request)
        {
            var key = (string)request["key"];
            var db = File.Exists(DbFileName) ? JObject.Parse(File.ReadAllText(DbFileName)) : new JObject();
            var value = db[key ?? ""] ?? throw new KeyNotFoundException($"db holds no key {key}.");
            return value.Type == JTokenType.String ? (string)value : value.ToString(Formatting.None);
        }
    }
}

// Stand-in for the wider product's SensingService, which the tray app (032 syrelia) tells of lid and
// power-source changes: it keeps the latest of each in sensing.json in the host's working directory.
using System;
using System.IO;
using Newtonsoft.Json.Linq;
using Prinerel.Data.Sensing;
using WtfPlugin.Net.Api.Service;
using WtfPlugin.Net.Api.Service.Attributes;
using WtfPlugin.Net.Api.Service.Context;

namespace HostServices
{
    [ServiceBinding("SensingService")]
    internal class SensingService : IWtfService
    {
        internal const string StateFileName = "sensing.json";
        private readonly object m_Lock = new object();

        internal SensingService()
        {
        }

        public void OnServiceBind(IServiceContext serviceContext)
        {
        }

        public void Dispose()
        {
        }

        [ServiceEndPointUrl("SetLidStateChange")]
        internal object SetLidStateChange(LidStateData data) => Store("LidState", data.LidState);

        /// <summary>
        /// The source is "AC" or "DC".
        /// </summary>
        [ServiceEndPointUrl("SetPowerSourceChange")]
        internal object SetPowerSourceChange(PowerSourceData data)
        {
            if (!Enum.TryParse(data.PowerSource, out PowerSource _))
                return new { result = false, message = $"Unknown power source {data.PowerSource}." };
            return Store("PowerSource", data.PowerSource);
        }

        private object Store(string key, JToken value)
        {
            lock (m_Lock)
            {
                var state = File.Exists(StateFileName) ? JObject.Parse(File.ReadAllText(StateFileName)) : new JObject();
                state[key] = value;
                File.WriteAllText(StateFileName, state.ToString());
            }

            return new { result = true, message = $"{key} is {value}." };
        }
    }
}

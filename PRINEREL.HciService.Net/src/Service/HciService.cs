using Newtonsoft.Json.Linq;
using Prinerel.Data.Message;
using PRINEREL.HciService.Net.Host;
using WtfPlugin.Net.Api.Service;
using WtfPlugin.Net.Api.Service.Attributes;
using WtfPlugin.Net.Api.Service.Context;
using WtfPlugin.Net.Api.Service.Events.Subscriber.Attributes;

namespace PRINEREL.HciService.Net.Service
{
    /// <summary>
    /// The HCI collector plug-in: creates the HciDataHost with its context and offers its calls.
    /// </summary>
    [ServiceBinding("hci_collector")]
    public class HciService : IWtfService
    {
        private HciDataHost m_HciDataHost;

        internal HciService()
        {
        }

        public void OnServiceBind(IServiceContext serviceContext)
        {
            m_HciDataHost = new HciDataHost(serviceContext);
        }

        public void Dispose()
        {
            m_HciDataHost?.StopAll();
        }

        /// <summary>
        /// The body is the filter JSON: {"provider guid": {"Events": {...}}}.
        /// </summary>
        [ServiceEndPointUrl("SetConfig")]
        internal OperationMessage SetConfig(string config) => m_HciDataHost.SetConfig(config);

        [ServiceEndPointUrl("GetConfig")]
        internal OperationMessage GetConfig() => m_HciDataHost.GetConfig();

        /// <summary>
        /// The body is {"preset": name, "is_enabled": true or false}.
        /// </summary>
        [ServiceEndPointUrl("Configure")]
        internal void Configure(JObject json) => m_HciDataHost.Configure((string)json["preset"], (bool)json["is_enabled"]);

        [ServiceEndPointUrl("StartHost")]
        internal void StartHost() => m_HciDataHost.StartHost();

        [ServiceEndPointUrl("StopHost")]
        internal StopResult StopHost() => m_HciDataHost.StopHost();

        [ServiceEndPointUrl("StopAll")]
        internal StopResult StopAll() => m_HciDataHost.StopAll();

        /// <summary>
        /// A collected debug-data folder was announced: its folder-ready record is written.
        /// </summary>
        [SubscribeChannel("debug_folder_created")]
        internal void OnDebugFolderCreated(string dataFolder) => m_HciDataHost.LogPrinerelFolderReady(dataFolder);
    }
}

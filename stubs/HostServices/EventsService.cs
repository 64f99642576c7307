// Stand-in for the services of the wider product that publish the events the plug-ins subscribe to
// (for 005: "/device/init" when the device is up, "debug_folder_created" when a debug-data folder is
// written, "debug_data_cleared" when the debug data is removed), and for the user interface that reads
// the "ws" notifications. "publish" sends an event through the host; "ws" gives the notifications seen
// on the "ws" channel so far.
using System.Collections.Concurrent;
using Newtonsoft.Json.Linq;
using WtfPlugin.Net.Api.Service;
using WtfPlugin.Net.Api.Service.Attributes;
using WtfPlugin.Net.Api.Service.Context;
using WtfPlugin.Net.Api.Service.Events.Publisher.Data;
using WtfPlugin.Net.Api.Service.Events.Subscriber.Attributes;

namespace HostServices
{
    [ServiceBinding("events")]
    internal class EventsService : IWtfService
    {
        private readonly ConcurrentQueue<JObject> m_WsNotifications = new ConcurrentQueue<JObject>();
        private IServiceContext m_ServiceContext;

        internal EventsService()
        {
        }

        public void OnServiceBind(IServiceContext serviceContext)
        {
            m_ServiceContext = serviceContext;
        }

        public void Dispose()
        {
        }

        /// <summary>
        /// {"channel": name, "data": value} publishes the value on the channel: a string as its text,
        /// anything else as JSON ({} when there is no data).
        /// </summary>
        [ServiceEndPointUrl("publish")]
        internal object Publish(JObject request)
        {
            var channel = (string)request["channel"];
            if (string.IsNullOrEmpty(channel))
                return new { result = false, message = "No channel given." };
            var data = request["data"] ?? new JObject();
            if (data.Type == JTokenType.String)
                m_ServiceContext.Publisher.PublishEvent(new PublishEventData<string> { EventChannelName = channel, Data = (string)data });
            else
                m_ServiceContext.Publisher.PublishEvent(new PublishEventData<JToken> { EventChannelName = channel, Data = data });
            return new { result = true, message = $"Published on {channel}." };
        }

        [SubscribeChannel("ws")]
        internal void OnWsNotification(JObject notification) => m_WsNotifications.Enqueue(notification);

        [ServiceEndPointUrl("ws")]
        internal JArray GetWsNotifications() => new JArray(m_WsNotifications.ToArray());
    }
}

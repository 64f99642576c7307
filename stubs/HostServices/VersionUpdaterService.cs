// Stand-in for the wider product's VersionUpdaterService, which the tray app (032 syrelia) asks to
// stop its update notifications: the choice is kept in version_updater.json in the host's working
// directory.
using Newtonsoft.Json.Linq;
using System.IO;
using WtfPlugin.Net.Api.Service;
using WtfPlugin.Net.Api.Service.Attributes;
using WtfPlugin.Net.Api.Service.Context;

namespace HostServices
{
    [ServiceBinding("VersionUpdaterService")]
    internal class VersionUpdaterService : IWtfService
    {
        internal const string StateFileName = "version_updater.json";

        internal VersionUpdaterService()
        {
        }

        public void OnServiceBind(IServiceContext serviceContext)
        {
        }

        public void Dispose()
        {
        }

        /// <summary>
        /// The body "true" stops the notifications, "false" lets them be shown again.
        /// </summary>
        [ServiceEndPointUrl("stop_update_notification")]
        internal object StopUpdateNotification(string stop)
        {
            if (!bool.TryParse(stop, out var stopped))
                return new { result = false, message = $"Expected true or false, not {stop}." };
            File.WriteAllText(StateFileName, new JObject { ["update_notification"] = !stopped }.ToString());
            return new { result = true, message = stopped ? "Update notifications stopped." : "Update notifications on." };
        }
    }
}

// Stand-in for the wider product's "actors" service calls the tray app (032 syrelia) makes: whether
// a dump is running and where the latest logs folder is (see Dumps in PrinerelService.cs).
using WtfPlugin.Net.Api.Service;
using WtfPlugin.Net.Api.Service.Attributes;
using WtfPlugin.Net.Api.Service.Context;

namespace HostServices
{
    [ServiceBinding("actors")]
    internal class ActorsService : IWtfService
    {
        internal ActorsService()
        {
        }

        public void OnServiceBind(IServiceContext serviceContext)
        {
        }

        public void Dispose()
        {
        }

        [ServiceEndPointUrl("get_dump_in_progress")]
        internal object GetDumpInProgress() => new { isDumpInProgress = Dumps.InProgress };

        [ServiceEndPointUrl("get_latest_logs_folder")]
        internal object GetLatestLogsFolder()
        {
            var folder = Dumps.LatestFolder;
            return folder == null
                ? new { result = false, message = "No logs folder yet." }
                : (object)new { result = true, message = folder };
        }
    }
}

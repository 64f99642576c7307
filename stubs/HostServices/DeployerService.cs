// Stand-in for the wider product's "deployer" log collection that the tray app (032 syrelia) asks
// for: the latest logs folder (see Dumps in PrinerelService.cs) is packed into
// collected/<folder>.zip in the host's working directory.
using System.IO;
using System.IO.Compression;
using WtfPlugin.Net.Api.Service;
using WtfPlugin.Net.Api.Service.Attributes;
using WtfPlugin.Net.Api.Service.Context;

namespace HostServices
{
    [ServiceBinding("deployer")]
    internal class DeployerService : IWtfService
    {
        internal DeployerService()
        {
        }

        public void OnServiceBind(IServiceContext serviceContext)
        {
        }

        public void Dispose()
        {
        }

        [ServiceEndPointUrl("logs/collect")]
        internal object CollectLogs()
        {
            var folder = Dumps.LatestFolder;
            if (folder == null) return new { result = false, message = "No logs folder to collect." };
            var archive = Path.Combine(Path.GetFullPath("collected"), Path.GetFileName(folder) + ".zip");
            Directory.CreateDirectory(Path.GetDirectoryName(archive));
            File.Delete(archive);
            ZipFile.CreateFromDirectory(folder, archive);
            return new { result = true, message = archive };
        }
    }
}

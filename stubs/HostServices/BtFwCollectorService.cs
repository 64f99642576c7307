// Stand-in for the wider product's Bluetooth firmware collector ("bt_fw_collector"), which hands HCI
// command packets to the Bluetooth controller. 029's SendHciCommand posts the packet bytes to
// /api/bt_fw_collector/collectors/send_hci_command_bytes of the host's gateway. There is no
// controller here, so each packet is recorded as one line of hex in hci_commands.txt in the host's
// working directory.
using System.IO;
using System.Text;
using WtfPlugin.Net.Api.Service;
using WtfPlugin.Net.Api.Service.Attributes;
using WtfPlugin.Net.Api.Service.Context;

namespace HostServices
{
    [ServiceBinding("bt_fw_collector")]
    internal class BtFwCollectorService : IWtfService
    {
        internal const string HciCommandsFileName = "hci_commands.txt";

        private readonly object m_Lock = new object();

        internal BtFwCollectorService()
        {
        }

        public void OnServiceBind(IServiceContext serviceContext)
        {
        }

        public void Dispose()
        {
        }

        /// <summary>
        /// The gateway hands the packet bytes on one char per byte (Latin-1), so the packet is turned
        /// back into the bytes it came as.
        /// </summary>
        [ServiceEndPointUrl("collectors/send_hci_command_bytes")]
        internal void SendHciCommandBytes(string packet)
        {
            var hex = new StringBuilder();
            foreach (var value in Encoding.Latin1.GetBytes(packet))
                hex.Append(value.ToString("X2"));
            lock (m_Lock) File.AppendAllText(HciCommandsFileName, hex + "\n");
        }
    }
}

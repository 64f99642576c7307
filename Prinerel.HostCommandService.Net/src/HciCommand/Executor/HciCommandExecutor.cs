/*
 * Sends a built HCI command byte stream by HTTP POST to a local service and throws an Exception
 * carrying the reason phrase on any non-success status. Each executor keeps one HttpClient for all
 * its calls.
 */
using System;
using System.Net.Http;
using System.Threading.Tasks;
using Prinerel.HostCommandService.Net.Data;

namespace Prinerel.HostCommandService.Net.HciCommand.Executor
{
  internal class HciCommandExecutor : IHciCommandExecutor
  {
    private const string SendHciCommandBytesUrl = "http://localhost:8082/api/bt_fw_collector/collectors/send_hci_command_bytes";
    public static IHciCommandExecutor CreateNew() => new HciCommandExecutor();
    private HttpClient http_client = new HttpClient();

    private HciCommandExecutor() { }

    public async Task ExecuteCommand(byte[] data)
    {
      HttpResponseMessage responseMessage = await http_client.PostAsync(SendHciCommandBytesUrl, new ByteArrayContent(data));

      if (!responseMessage.IsSuccessStatusCode)
      {
        throw new Exception(responseMessage.ReasonPhrase);
      }
    }
  }
}

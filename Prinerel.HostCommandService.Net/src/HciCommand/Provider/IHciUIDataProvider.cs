/*
 * Contract for looking up an HCI configuration by opcode and configuration type.
 */
using HostCommandUiTypes.Api.Hci;
using Newtonsoft.Json;
using Prinerel.HostCommandService.Net.Provider;

namespace Prinerel.HostCommandService.Net.HciCommand.Provider
{
  public interface IHciUIDataProvider
  {
    IHciConfiguration GetHciConfiguration(uint opCode, uint type);
  }
}

/*
 * Contract for sending an HCI command byte stream.
 */
using System.Threading.Tasks;
using Prinerel.HostCommandService.Net.Data;

namespace Prinerel.HostCommandService.Net.HciCommand.Executor
{
  internal interface IHciCommandExecutor
  {
    Task ExecuteCommand(byte[] command);
  }
}

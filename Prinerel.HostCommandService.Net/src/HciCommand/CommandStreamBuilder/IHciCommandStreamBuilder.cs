/*
 * Contract for turning HCI command data into a byte stream.
 */
using Prinerel.HostCommandService.Net.Data;

namespace Prinerel.HostCommandService.Net.HciCommand.CommandStreamBuilder
{
  internal interface IHciCommandStreamBuilder
  {
    byte[] GetCommandStream(HciCommandData data);
  }
}

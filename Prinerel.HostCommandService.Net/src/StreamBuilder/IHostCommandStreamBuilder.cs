/*
 * Contract for encoding command values either as a string or as raw bytes.
 */
using HostCommandUiTypes.Api.HostCommand;
using Prinerel.HostCommandService.Net.Data;
using Prinerel.YoyoHostCommands.Data.Command;
using Prinerel.YoyoHostCommands.Data;

namespace Prinerel.HostCommandService.Net.StreamBuilder
{
  internal interface IHostCommandStreamBuilder
  {
    string GetStringFromCommandValues(CommandValues commandValues);
    byte[] GetBytesFromCommandValues(CommandValues commandValues);
  }
}

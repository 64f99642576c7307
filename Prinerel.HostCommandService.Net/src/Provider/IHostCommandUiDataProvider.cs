/*
 * Contract for browsing hardware names, then group ids, command ids and single host commands.
 */
using System.Collections.Generic;
using Prinerel.YoyoHostCommands.Data.Command;

namespace Prinerel.HostCommandService.Net.Provider
{
  internal interface IHostCommandUiDataProvider
  {
    IEnumerable<string> GetHwNames();
    IEnumerable<uint> GetGroupIds(string hwName);
    IEnumerable<uint> GetCommandIds(string hwName, uint groupId);
    HostCommand GetHostCommand(string hwName, uint grpId, uint cmdId);
  }
}

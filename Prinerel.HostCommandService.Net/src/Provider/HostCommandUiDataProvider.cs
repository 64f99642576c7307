/*
 * Serves host command definitions to the UI from two levels of JSON. The constructor reads the
 * hardware list file, a map from hardware name to that hardware's group file name, and keeps the
 * directory it sits in. Each query for groups, group ids, command ids or a command goes through
 * GetGroups, which reads and parses the group file again, so edits show on the next call. Unknown
 * hardware names give empty results or null rather than errors.
 */
using HostCommandUiTypes.Api.HostCommand;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Prinerel.YoyoHostCommands.Data.Command;

namespace Prinerel.HostCommandService.Net.Provider
{
  internal class HostCommandUiDataProvider : IHostCommandUiDataProvider
  {
    private Dictionary<string, string> m_hwNamesToFiles;
    private string m_filesDirectory;

    public static IHostCommandUiDataProvider CreateNew(string workspaceDir, string core = "") => new HostCommandUiDataProvider(workspaceDir, core);

    private HostCommandUiDataProvider(string workspaceDir, string core)
    {

      var commandsDirectory = PathDefs.GetHostCommandsDir(workspaceDir, core);
      var commandFilePath = Path.Combine(commandsDirectory, PathDefs.HostCommandsList);

      using (StreamReader sr = new StreamReader(commandFilePath))
      {
        string commands = sr.ReadToEnd();
        var settings = new JsonSerializerSettings()
        {
          MissingMemberHandling = MissingMemberHandling.Ignore
        };

        m_hwNamesToFiles = JsonConvert.DeserializeObject<Dictionary<string, string>>(commands, settings);
        m_filesDirectory = Path.GetDirectoryName(commandFilePath);
      }
    }

    /// <summary>
    /// Empty when the list file held JSON null.
    /// </summary>
    public IEnumerable<string> GetHwNames() => m_hwNamesToFiles?.Keys ?? Enumerable.Empty<string>();

    public IEnumerable<Group> GetGroups(string hwName)
    {
      if (m_hwNamesToFiles == null || !m_hwNamesToFiles.ContainsKey(hwName))
      {
        return Enumerable.Empty<Group>();
      }

      // Joined with "/", so hardware A mapped to "a.json" resolves to the list file's directory +
      // "/a.json".
      var filePath = m_filesDirectory + "/" + m_hwNamesToFiles[hwName];

      using (StreamReader sr = new StreamReader(filePath))
      {
        string commands = sr.ReadToEnd();
        var settings = new JsonSerializerSettings()
        {
          MissingMemberHandling = MissingMemberHandling.Ignore
        };
        var groups = JsonConvert.DeserializeObject<IEnumerable<Group>>(commands, settings);
        // A group file holding JSON null is treated as having no groups.
        if (groups == null) return Enumerable.Empty<Group>();

        return groups;
      }
    }

    public IEnumerable<uint> GetGroupIds(string hwName)
    {
      var grpIds = new List<uint>();
      // Groups without a GroupId are left out; the rest are converted to uint in file order.
      GetGroups(hwName).ToList().ForEach(grp => { if (grp.GroupId != null) grpIds.Add(grp.GroupId.ToObject<uint>()); });

      return grpIds;
    }

    public IEnumerable<uint> GetCommandIds(string hwName, uint grpId)
    {
      var cmdIds = new List<uint>();

      var grp = GetGroups(hwName).FirstOrDefault(grp => grp.GroupId != null && grp.GroupId.ToObject<uint>() == grpId);
      if (grp == null) return cmdIds;

      // Commands with a null CmdId are skipped.
      grp.Commands.ToList().ForEach(cmd => { if (cmd.CmdId != null) cmdIds.Add(cmd.CmdId.ToObject<uint>()); });

      return cmdIds;
    }

    public HostCommand GetHostCommand(string hwName, uint grpId, uint cmdId)
    {
      var grp = GetGroups(hwName).FirstOrDefault(grp => grp.GroupId != null && grp.GroupId.ToObject<uint>() == grpId);
      // Null when the group, its command list or a matching command is missing.
      var cmd = grp?.CommandsInternal?.FirstOrDefault(cmd => cmd.CmdId != null && cmd.CmdId.ToObject<uint>() == cmdId);

      return cmd;
    }
  }
}

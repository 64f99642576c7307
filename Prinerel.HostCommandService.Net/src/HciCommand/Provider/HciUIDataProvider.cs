/*
 * Loads the HCI command definitions once, at construction, from the HCI commands JSON file in the
 * directory PathDefs picks for the workspace and core, into a map from opcode to command. Later
 * lookups use only that map; the file is not read again.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using HostCommandUiTypes.Api.Hci;
using Newtonsoft.Json;
using Prinerel.YoyoHostCommands.Data.Hci;
using Prinerel.HostCommandService.Net.Provider;

namespace Prinerel.HostCommandService.Net.HciCommand.Provider
{
  internal class HciUIDataProvider : IHciUIDataProvider
  {
    private readonly IDictionary<uint, YoyoHostCommands.Data.Hci.HciCommand> m_OpCodeToHciCommand;

    public static IHciUIDataProvider CreateNew(string workspaceDir, string core = "") => new HciUIDataProvider(workspaceDir, core);

    // Hide default constructor
    private HciUIDataProvider()
    {
      m_OpCodeToHciCommand = new Dictionary<uint, YoyoHostCommands.Data.Hci.HciCommand>();
    }

    public HciUIDataProvider(string workspaceDir, string core = "")
    {
      var commandsDirectory = PathDefs.GetHostCommandsDir(workspaceDir, core);
      var commandFilePath = Path.Combine(commandsDirectory, PathDefs.HciCommandsFile);

      using (StreamReader sr = new StreamReader(commandFilePath))
      {
        string commands = sr.ReadToEnd();
        // The JSON object's keys are parsed as uint opcodes, so each key must be a number that
        // fits a uint.
        m_OpCodeToHciCommand = JsonConvert.DeserializeObject<IDictionary<uint, YoyoHostCommands.Data.Hci.HciCommand>>(commands);
      }
    }

    public IHciConfiguration GetHciConfiguration(uint opCode, uint type)
    {
      if (!m_OpCodeToHciCommand.ContainsKey(opCode))
      {
        return null;
      }

      // Null when the command has no configuration list or none whose Type converts to the
      // requested type; entries with a null Type are skipped.
      return m_OpCodeToHciCommand[opCode].Configurations?.FirstOrDefault(c => c.Type != null && c.Type.ToObject<uint>() == type);
    }
  }
}

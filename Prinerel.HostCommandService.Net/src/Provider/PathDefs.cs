/*
 * Names the host command files and directories and picks the directory to read them from. Both
 * GetHostCommandsDir overloads use the user directory when it exists on disk and otherwise fall
 * back to the default one, so a present user directory replaces the default as a whole.
 */
using System.IO;

namespace Prinerel.HostCommandService.Net.Provider
{
  public static class PathDefs
  {
    public const string HostCommandsDir = "HostCommands";
    public const string HostCommandsUserDir = "HostCommandsUser";
    public const string HostCommandsList = "HostCommandsHwList.json";
    public const string HciCommandsFile = "HciCommands.json";

    public const string SignalsDirectoryName = "Signals";

    public const string MetadataFile = "host_commands.metadata.txt";

    public static string GetHostCommandsDir(string workspace)
    {
      var hostCmdsUserPath = Path.Combine(workspace, HostCommandsUserDir);
      return Directory.Exists(hostCmdsUserPath) ? hostCmdsUserPath : Path.Combine(workspace, HostCommandsDir);
    }

    public static string GetHostCommandsDir(string workspace, string core)
    {
      // With workspace W and core c this returns W/HostCommandsUser/c if it exists, else
      // W/HostCommands/c without checking that it exists.
      var hostCmdsUserPath = Path.Combine(workspace, HostCommandsUserDir, core);
      return Directory.Exists(hostCmdsUserPath) ? hostCmdsUserPath : Path.Combine(workspace, HostCommandsDir, core);
    }
  }
}

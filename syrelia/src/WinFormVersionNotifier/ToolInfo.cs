using System;

namespace WinFormVersionNotifier
{
    /// <summary>
    /// The tool the update notice is about: its name (the prefix of its version folders) and the
    /// version it runs.
    /// </summary>
    public class ToolInfo
    {
        public string ToolName { get; set; }
        public Version LatestVersion { get; set; }
    }
}

/*
 * Controls the Linux iwlwifi driver through bash commands, the firmware debug INI file and the
 * driver's debugfs entries. Enable and Disable load and unload the module with modprobe, and
 * RestartDriver runs them in sequence. SetPreset and GetCurrentPreset rewrite and read the
 * FW_DBG_PRESET entry of the debug config file through the INI parser. Dump writes to the debugfs
 * collect trigger and blocks until a firmware dump archive appears in /var/log. GetTlvs reads the
 * firmware ucode file whose prefix the driver reports in debugfs.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text.RegularExpressions;
using System.Threading;
using WiFi.Core.Api.Service.Linux;

namespace WiFi.Core.Imp.Service.Linux.Driver
{
    /// <summary>
    /// A utility class to handle all Linux WiFi driver actions and information
    /// </summary>
    public class LinuxWiFiDriverService : ILinuxWiFiDriverService, IDisposable
    {
        private IIniFileParser m_iniFileParser;
        private const string presetDbgConfigFile = "/lib/firmware/iwl-dbg-cfg.ini";
        private const string FW_DBG_PRESET = "FW_DBG_PRESET";
        /// <summary>
        /// Set by the file watcher callbacks in Dump while the calling thread waits on it; released
        /// by Dispose.
        /// </summary>
        private AutoResetEvent autoEvent = new AutoResetEvent(false);

        private const string LOG_FOLDER = "/var/log";

        public LinuxWiFiDriverService()
            : this(new IniFileParser())
        {
        }
        
        private LinuxWiFiDriverService(IIniFileParser iniFileParser)
        {
            m_iniFileParser = iniFileParser;
        }

        public bool Enable()
        {
            // Only an exception from starting or reading the process yields false. ExecBashCmd
            // does not look at the command's exit code.
            bool res = true;
            try
            {
                ExecBashCmd("modprobe iwlwifi");
            }
            catch (Exception)
            {
                res = false;
            }
            
            return res;
        }
        public bool Disable()
        {
            bool res = true;
            try
            {
                ExecBashCmd("modprobe iwlwifi -r");
            }
            catch (Exception)
            {
                res = false;
            }
            
            return res;
        }
        
        public bool SetPreset(string presetID)
        {
            List<KeyValuePair<string, string>> conf = m_iniFileParser.Parse(presetDbgConfigFile);
            // SetValue returns false for an empty presetID or when the file has no FW_DBG_PRESET
            // entry. The file is rewritten only when it returns true. Parse throws first if the
            // file is missing.
            var res = m_iniFileParser.SetValue(conf, FW_DBG_PRESET, presetID);
            
            if (res)
            {
                m_iniFileParser.WriteConfToFile(conf, presetDbgConfigFile);
            }
            
            return res;
        }
        
        public void RestartDriver()
        {
            // Disable's result is ignored, so Enable runs even if unloading failed.
            Disable();
            Enable();
        }
        
        public string GetCurrentPreset()
        {
            List<KeyValuePair<string, string>> conf = m_iniFileParser.Parse(presetDbgConfigFile);
            
            // Returns string.Empty when the entry is absent. Parse throws if the config file does
            // not exist.
            return m_iniFileParser.GetValueOf(conf, FW_DBG_PRESET);
        }
        
        public string Dump()
        {
            var res = "";
            // Clears any signal left from an earlier dump, so WaitOne below waits for this one.
            autoEvent.Reset();
            var dirs = Directory.GetDirectories("/sys/kernel/debug/iwlwifi");
            // Exactly one device directory is expected under debugfs. With none or several, the
            // empty string is returned without triggering a dump.
            if (dirs.Length != 1)
            {
                return res;
            }
            // GetDirectories returns full paths, so Path.Combine keeps dirs[0] as the base and the
            // first argument has no effect.
            var triggerPath = Path.Combine("/sys/kernel/debug/iwlwifi", dirs[0], "iwlmvm/fw_dbg_collect");
            if (File.Exists(triggerPath))
            {
                using (var fw = new FileSystemWatcher(LOG_FOLDER))
                {
                    fw.NotifyFilter = NotifyFilters.CreationTime
                                      | NotifyFilters.FileName
                                      | NotifyFilters.LastWrite;
                    fw.EnableRaisingEvents = true;
                    fw.IncludeSubdirectories = false;
                    
                    // Either a change or a creation of a matching file stores its full path and
                    // releases the waiting thread.
                    fw.Changed += (object sender, FileSystemEventArgs e) =>
                    {
                        res = e.FullPath;
                        autoEvent.Set();
                    };
                    fw.Created += (object sender, FileSystemEventArgs e) =>
                    {
                        res = e.FullPath;
                        autoEvent.Set();
                    };
                    // Only files named like iwl-fw*.tgz directly inside /var/log wake the wait.
                    fw.Filter = "iwl-fw*.tgz";
                    // Writing 1 to fw_dbg_collect starts collection; the handlers are already
                    // attached, so the resulting archive is caught.
                    ExecBashCmd("echo 1 > " + triggerPath);
                    // There is no timeout. If no matching file appears, this call blocks
                    // indefinitely.
                    autoEvent.WaitOne();
                }
            }
            else
            {
                return res;
            }
            
            return res;
        }

        public byte[] GetTlvs()
        {
            var fwPrefix = GetFwPrefix();
            // An empty prefix, from no unique device directory or no prefix line, matches every
            // .ucode file. The first path GetFiles returns is read whole.
            var uCodeFiles = Directory.GetFiles("/lib/firmware", fwPrefix + "*.ucode");
            if (uCodeFiles.Length == 0)
            {
                throw new FileNotFoundException("Couldn't find " + fwPrefix + "*.ucode, is driver enabled?");
            }
            
            return File.ReadAllBytes(uCodeFiles[0]);
        }
        
        /// <summary>
        /// Reads iwlmvm/fw_ver line by line and returns group 1 of the first line matching
        /// FwPrefix, or string.Empty.
        /// </summary>
        private string GetFwPrefix()
        {
            var res = string.Empty;
            var dirs = Directory.GetDirectories("/sys/kernel/debug/iwlwifi");
            if (dirs.Length != 1)
            {
                return string.Empty;
            }
            var triggerPath = Path.Combine("/sys/kernel/debug/iwlwifi", dirs[0], "iwlmvm/fw_ver");
            if (File.Exists(triggerPath))
            {
                using (var sr = new StreamReader(triggerPath))
                {
                    string line = sr.ReadLine();
                    while (line != null)
                    {
                        line = line.Trim();
                        if (FwPrefix.IsMatch(line))
                        {
                            // For a line "FW prefix: abc-12", group 1 is "abc-12".
                            res = FwPrefix.Match(line).Groups[1].ToString();
                            break;
                        }
                        line = sr.ReadLine();
                    }
                }
            }

            return res;
        }

        private string ExecBashCmd(string cmd)
        {
            // The command is wrapped in double quotes for bash -c, so inner quotes are
            // backslash-escaped. For example, echo "x" becomes -c "echo \"x\"".
            var escapedArgs = cmd.Replace("\"", "\\\"");
            var psi = new ProcessStartInfo
            {
                FileName = "/bin/bash",
                Arguments = $"-c \"{escapedArgs}\"",
                RedirectStandardOutput = true,
                UseShellExecute = false,
                CreateNoWindow = true,
            };
            var process = new Process 
            { 
                StartInfo = psi
            };

            process.Start();
            // Standard output is read to the end before WaitForExit, so a full output pipe cannot
            // stall the child process.
            var output = process.StandardOutput.ReadToEnd();
            process.WaitForExit();
            
            return output;
        }

        public void Dispose()
        {
            // The empty using block disposes the wait handle used by Dump.
            using (autoEvent)
            {
            }
        }
        
        /// <summary>
        /// The whole trimmed line must be "FW prefix:", then whitespace, then one non-space token,
        /// which is captured as group 1.
        /// </summary>
        private static readonly Regex FwPrefix = new Regex(@"^FW prefix:\s+(\S+)$");
    }
}

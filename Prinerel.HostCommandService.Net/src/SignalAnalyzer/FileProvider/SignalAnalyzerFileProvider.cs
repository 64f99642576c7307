/*
 * Reads a JSON array of signal groups from a file under the workspace's signals directory, either
 * directly in it or in one named subdirectory. The constructor resolves the signals directory
 * once. GetSignalsGroups builds the file path, makes it absolute, rejects any path that lands
 * outside that directory, checks that the file exists and then deserializes it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using HostCommandUiTypes.Api.SignalAnalyzer;
using Newtonsoft.Json;
using Prinerel.HostCommandService.Net.Provider;
using Prinerel.YoyoHostCommands.Data.SignalAnalyzer;

namespace Prinerel.HostCommandService.Net.SignalAnalyzer.FileProvider
{
    internal class SignalAnalyzerFileProvider : ISignalAnalyzerFileProvider
    {
        private readonly string _signalDirPath;

        public static ISignalAnalyzerFileProvider CreateNew(string workspaceDir) =>
            new SignalAnalyzerFileProvider(workspaceDir);
        private SignalAnalyzerFileProvider(string workspaceDir)
        {
             _signalDirPath = PathDefs.GetHostCommandsDir(workspaceDir, PathDefs.SignalsDirectoryName);
        }

        public IEnumerable<ISignalsGroup> GetSignalsGroups(string fileName, string dirName)
        {
            
            // An empty dirName means the file sits directly in the signals directory; a null
            // dirName takes the first branch, where Path.Combine throws ArgumentNullException.
            string filePath = dirName != string.Empty
                ? Path.Combine(_signalDirPath, dirName, fileName)
                : Path.Combine(_signalDirPath, fileName);

            // Resolving to a full path collapses ".." segments, so a name like "../x.json"
            // resolves outside the directory and fails the next check.
            filePath = Path.GetFullPath(filePath);
            if (!IsInsideDirectory(filePath, Path.GetFullPath(_signalDirPath)))
            {
                throw new Exception("Signals file does not exist.");
            }

            if(!File.Exists(filePath))
            {
                throw new Exception("Signals file does not exist.");
            }
            // Read or parse errors are rethrown with the original message appended; the two checks
            // above throw outside this try and keep their own message.
            try
            {
                using (StreamReader file = new StreamReader(filePath))
                {
                    string jsonString = file.ReadToEnd();

                    return JsonConvert.DeserializeObject<IEnumerable<SignalsGroup>>(jsonString);
                }
            }
            catch (Exception e)
            {
                throw new Exception("Signals file could not be read - " + e.Message);
            }
        }

        /// <summary>
        /// The trailing separator stops a sibling directory with a longer name from matching, e.g.
        /// "C:\w\signals" becomes "C:\w\signals\", so "C:\w\signalsX\a.json" is rejected; the
        /// comparison is ordinal, so it is case-sensitive.
        /// </summary>
        private static bool IsInsideDirectory(string path, string directory)
        {
            string dir = directory.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar)
                         + Path.DirectorySeparatorChar;
            return path.StartsWith(dir, StringComparison.Ordinal);
        }
    }
}

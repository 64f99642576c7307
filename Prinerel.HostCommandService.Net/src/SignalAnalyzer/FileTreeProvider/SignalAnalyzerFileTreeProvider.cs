/*
 * Builds a two-level listing of the workspace's signals directory: the names of its own files,
 * plus each immediate subdirectory with the names of that subdirectory's files. The constructor
 * checks once whether the directory exists. GetFileTree throws if it did not, and otherwise
 * enumerates the disk fresh on every call. The service creates a new instance for each
 * GetSignalFileTree request, so a directory that appears later is picked up on the next request.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Prinerel.HostCommandService.Net.Data;
using Prinerel.HostCommandService.Net.Provider;

namespace Prinerel.HostCommandService.Net.SignalAnalyzer.FileTreeProvider
{
    internal class SignalAnalyzerFileTreeProvider : ISignalAnalyzerFileTreeProvider
    {
        private readonly DirectoryInfo _signalsDirectoryInfo;

        public static ISignalAnalyzerFileTreeProvider CreateNew(string workspaceDir) =>
            new SignalAnalyzerFileTreeProvider(workspaceDir);

        private SignalAnalyzerFileTreeProvider(string workspaceDir)
        {
            string signalsDirPath = PathDefs.GetHostCommandsDir(workspaceDir, PathDefs.SignalsDirectoryName);

            // When the directory is missing the field stays null, and the constructor does not
            // fail; the error is raised by GetFileTree.
            if (Directory.Exists(signalsDirPath))
            {
                _signalsDirectoryInfo = new DirectoryInfo(signalsDirPath);
            }
        }
        public SignalAnalyzerDirectory GetFileTree()
        {
            if (_signalsDirectoryInfo == null)
            {
                throw new Exception("Signals Directory not found.");
            }
            
            var signalsDirFiles = new List<SignalAnalyzerFile>();
            var signalsDirDirectories = new List<SignalAnalyzerDirectory>();
            // The lists are attached before they are filled, so the AddRange calls below populate
            // the returned object in place.
            var signalsDir = new SignalAnalyzerDirectory
            {
                Name = _signalsDirectoryInfo.Name,
                Files = signalsDirFiles,
                Directories = signalsDirDirectories,
            };
            
            // Only file names are kept, not paths, and no sorting is applied, so the order is
            // whatever the file system enumeration returns.
            signalsDirFiles.AddRange(
                _signalsDirectoryInfo.EnumerateFiles().Select(file => new SignalAnalyzerFile{Name = file.Name}));
            signalsDirDirectories.AddRange(
                _signalsDirectoryInfo.EnumerateDirectories().Select(dir =>
                {
                    var dirFiles = new List<SignalAnalyzerFile>();
                    // Directories is never assigned on subdirectory entries, so anything nested
                    // deeper than one level is left out of the tree.
                    var dirDir = new SignalAnalyzerDirectory
                    {
                        Name = dir.Name,
                        Files = dirFiles,
                    };
                    dirFiles.AddRange(dir.EnumerateFiles().Select(file => new SignalAnalyzerFile{Name = file.Name}));

                    return dirDir;
                }));
            return signalsDir;
        }
    }
}

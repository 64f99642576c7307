/*
 * Copies a directory's files, and optionally its subdirectories recursively, to a destination,
 * overwriting files that already exist there. The source and the created destination go through
 * AlignPathToLongPath, so long paths get the long-path prefix. Each file target, however, is built
 * from destDirName as given.
 */
using System;
using System.IO;
using Types.Extensions.String;

namespace Types.Extensions.IO
{
    public static class OsExtensions
    {
        public static void CopyDirectoryTo(this string sourceDirName, string destDirName, bool copySubDirs)
        {
            var dir = new DirectoryInfo(sourceDirName.AlignPathToLongPath());

            if (!dir.Exists)
            {
                throw new DirectoryNotFoundException("Source directory does not exist or could not be found: " + sourceDirName);
            }

            Directory.CreateDirectory(destDirName.AlignPathToLongPath());

            var dirs = dir.GetDirectories();
            var files = dir.GetFiles();
            foreach (var file in files)
            {
                var temppath = Path.Combine(destDirName, file.Name);
                // A file that fails to copy is skipped, and the remaining files are still copied.
                try
                {
                    file.CopyTo(temppath, true);
                }
                catch (Exception)
                {
                }
            }

            if (!copySubDirs)
            {
                return;
            }

            foreach (var subdir in dirs)
            {
                var temppath = Path.Combine(destDirName, subdir.Name);
                subdir.FullName.CopyDirectoryTo(temppath, copySubDirs);
            }
        }
    }
}

/*
 * Records the file version of TrinityLib.dll in the executing assembly's folder in a static field,
 * and logs the path and the version. The field stays null when the file has no version. Any
 * exception, such as a missing file, is logged and not rethrown.
 */
using System;
using System.IO;
using System.Reflection;
using System.Diagnostics;

namespace BTAnalyzer
{
    static class TrinityFileInfo
    {
        public static string trinityFileVersion;
        public static void CaptureTrinityFileInfo(TrinityContext.IServiceContext m_ServiceContext)
        {
            string fileName = "TrinityLib.dll";
            try
            {
                string currentDirectory = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
                m_ServiceContext.Logger.Debug("DLL File Name: " + currentDirectory + "\\" + fileName, 0);
                // The path is joined with a backslash, the Windows separator.
                FileVersionInfo fvi = FileVersionInfo.GetVersionInfo(currentDirectory + "\\" + fileName);
                if (fvi.FileVersion != null)
                {
                    trinityFileVersion = fvi.FileVersion;
                    m_ServiceContext.Logger.Debug("Trinity DLL File Version: " + trinityFileVersion, 0);
                } else
                {
                    m_ServiceContext.Logger.Debug("Trinity DLL File Version: not found.", 0);
                }
            } catch ( Exception ex)
            {
                m_ServiceContext.Logger.Debug("CaptureTrinityFileInfo: Exception caught " + ex, 0);
            }

        }

    }
}

/*
 * Serves one preset container for a single file path and returns null for any other path, matched
 * by exact full-name string comparison.
 */
using System;
using System.IO;

namespace Dorvadex.DebugData.Parser.Core.Imp.Parsers.File.WiFi.Container.Provider
{
    internal class WiFiFwFilteredDataContainerProvider : IWiFiFwDataContainerProvider, IDisposable
    {
        private readonly FileInfo m_FileInfo;
        private readonly IWiFiFwDataContainer m_WiFiFwDataContainer;

        internal WiFiFwFilteredDataContainerProvider(FileInfo fileInfo, IWiFiFwDataContainer wiFiFwDataContainer)
        {
            m_FileInfo = fileInfo;
            m_WiFiFwDataContainer = wiFiFwDataContainer;
        }

        public IWiFiFwDataContainer GetWiFiFwDataContainer(FileInfo fileInfo)
        {
            return fileInfo.FullName != m_FileInfo.FullName ? null : m_WiFiFwDataContainer;
        }

        public void Dispose()
        {
            // Disposing the provider disposes the wrapped container; the using statement skips a
            // null one.
            using (m_WiFiFwDataContainer)
            {
            }
        }
    }
}

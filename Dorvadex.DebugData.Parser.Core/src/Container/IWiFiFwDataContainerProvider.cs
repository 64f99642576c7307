using System.IO;

namespace Dorvadex.DebugData.Parser.Core.Imp.Parsers.File.WiFi.Container
{
    internal interface IWiFiFwDataContainerProvider
    {
        /// <summary>
        /// The container of the file, or null when this provider does not serve it.
        /// </summary>
        IWiFiFwDataContainer GetWiFiFwDataContainer(FileInfo fileInfo);
    }
}

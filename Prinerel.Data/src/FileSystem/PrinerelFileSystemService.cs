using System.IO;

namespace Prinerel.Data.FileSystem
{
    /// <summary>
    /// Keeps both folders under PRINEREL2G in the system temp folder (TMPDIR on Linux); the folders
    /// are not created here.
    /// </summary>
    public class PrinerelFileSystemService : IPrinerelFileSystemService
    {
        private static readonly IPrinerelFileSystemService Instance = new PrinerelFileSystemService();

        private readonly string m_RootDirectory = Path.Combine(Path.GetTempPath(), "PRINEREL2G");

        public static IPrinerelFileSystemService GetFileSystemService() => Instance;

        private PrinerelFileSystemService()
        {
        }

        public string GetPrinerelTempDirectory() => Path.Combine(m_RootDirectory, "Temp");

        public string GetPrinerelDbDirectory() => Path.Combine(m_RootDirectory, "Db");
    }
}

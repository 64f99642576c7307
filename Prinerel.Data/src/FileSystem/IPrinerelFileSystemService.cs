namespace Prinerel.Data.FileSystem
{
    /// <summary>
    /// The folders that the services share for their temporary files and their db files.
    /// </summary>
    public interface IPrinerelFileSystemService
    {
        string GetPrinerelTempDirectory();

        string GetPrinerelDbDirectory();
    }
}

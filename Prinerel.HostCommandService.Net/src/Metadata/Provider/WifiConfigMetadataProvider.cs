using Prinerel.HostCommandService.Net.Metadata;
using Prinerel.HostCommandService.Net.Provider;
using System.Text.RegularExpressions;
using Types.Extensions.String;
using System.IO;

namespace Prinerel.HostCommandService.Net.Metadata.Provider
{
  /// <summary>
  /// Looks up one value from the metadata text file.
  /// </summary>
  public interface IWifiConfigMetadataProvider
  {
    string GetMetadata(string key);
  }


  public class WifiConfigMetadataProvider : IWifiConfigMetadataProvider
  {
    private readonly string m_MetadataFilePath;

    public static IWifiConfigMetadataProvider CreateNew(string workspace) => new WifiConfigMetadataProvider(workspace);

    private WifiConfigMetadataProvider(string workspace)
    {
      // The file sits at the top of the user directory when that exists, else of the default one.
      m_MetadataFilePath = Path.Combine(PathDefs.GetHostCommandsDir(workspace), PathDefs.MetadataFile);
    }


    /// <summary>
    /// Rereads and reparses the whole file on every call; an absent key throws
    /// KeyNotFoundException.
    /// </summary>
    public string GetMetadata(string key)
    {
      GetAllMetadata();
      return GetAllMetadata()[key];
    }

    // Regex to search for
    // @hex: 45
    //   * the key is any sequence of characters that are not a :
    //   * the value is any sequence of characters up to the next @
    const string RegexPattern = @"@([^:]*):([^@]*)";

    private WifiConfigMetadata GetAllMetadata()
    {
      string metadataRawFileString = File.ReadAllText(m_MetadataFilePath.AlignFilePathToLongPath());

      // reads  in all comments from the file 
      Regex r = new Regex(RegexPattern, RegexOptions.Multiline);

      var metadataDictionary = new WifiConfigMetadata();
      
      var match = r.Match(metadataRawFileString);
      // A later duplicate key overwrites an earlier one.
      if (match.Success)
      {
        metadataDictionary[match.Groups[1].Value] = match.Groups[2].Value.TrimStart(); // first group is the key
      }
      // Values keep trailing whitespace and line breaks up to the next @; only leading whitespace
      // is trimmed.
      while (match.NextMatch().Success)
      {
        match = match.NextMatch();
        metadataDictionary[match.Groups[1].Value] = match.Groups[2].Value.TrimStart(); // first group is the key
      }
      return metadataDictionary;
    }

  }
}

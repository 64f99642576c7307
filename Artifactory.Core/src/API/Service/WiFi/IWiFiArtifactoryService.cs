namespace Artifactory.Core.API.Service.WiFi;

using Data.WiFi;

/// <summary>
/// Shares its download data type with the Fseq service.
/// </summary>
public interface IWiFiArtifactoryService : IArtifactoryService<WiFiArtifactoryDownLoadData>
{
}

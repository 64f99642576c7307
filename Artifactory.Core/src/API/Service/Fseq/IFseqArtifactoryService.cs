namespace Artifactory.Core.API.Service.Fseq;

using Data.WiFi;

/// <summary>
/// Fseq artifacts are found and unpacked like the WiFi ones, so it takes the WiFi download data.
/// </summary>
public interface IFseqArtifactoryService : IArtifactoryService<WiFiArtifactoryDownLoadData>
{
}

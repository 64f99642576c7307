namespace Artifactory.Core.API.Service.Bt;

using Data.Bt;

/// <summary>
/// Bt downloads take their own data type, unlike the WiFi and Fseq services.
/// </summary>
public interface IBtArtifactoryService : IArtifactoryService<BtArtifactoryDownLoadData>
{
}

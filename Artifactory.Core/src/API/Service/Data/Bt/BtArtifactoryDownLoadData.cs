/*
 * Bt request options that choose whether memory and header files are downloaded.
 */
namespace Artifactory.Core.API.Service.Data.Bt;

public sealed class BtArtifactoryDownLoadData : ArtifactoryDownLoadData
{
    public bool IncludeMemoryFiles { get; set; }

    public bool IncludeHeaderFiles { get; set; } = true;
}

/*
 * Result object filled in by the services; its setters are internal, so callers only read it
 * through the public interface.
 */
namespace Artifactory.Core.API.Service.Data.ReturnData;

internal sealed class ArtifactoryServiceReturnData : IArtifactoryServiceReturnData
{
    public bool HasPassed { get; internal set; }

    public string ErrorMessage { get; internal set; }

    public DirectoryInfo DownLoadDirectory { get; internal set; }
}

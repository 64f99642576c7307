/*
 * Read-only view of a download outcome: success flag, error text and output folder.
 */
namespace Artifactory.Core.API.Service.Data.ReturnData;

public interface IArtifactoryServiceReturnData
{
    bool HasPassed { get; }

    string ErrorMessage { get; }

    DirectoryInfo DownLoadDirectory { get; }
}

/*
 * Generic download contract; "in" makes it contravariant in the request data type.
 */
namespace Artifactory.Core.API.Service;

using Data;
using Data.ReturnData;

public interface IArtifactoryService<in TDownLoadType>
    where TDownLoadType : ArtifactoryDownLoadData
{
    IArtifactoryServiceReturnData DownLoadArtifacts(TDownLoadType artifactoryDownLoadData);
}

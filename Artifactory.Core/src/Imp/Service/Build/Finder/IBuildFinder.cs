/*
 * Turns a prepared search URL and a hardware token into artifact URLs for one endpoint.
 */
namespace Artifactory.Core.Imp.Service.Build.Finder;

using Attributes;
using Data;

internal interface IBuildFinder
{
    IEnumerable<Url> GetBuildArtifactsPaths(ConnectionAttribute connectionAttribute, string buildFindRequest, string hwToken);
}

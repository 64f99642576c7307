/*
 * Chooses one endpoint from the candidate connection attributes; null means none worked, and
 * BtArtifactoryService then throws.
 */
namespace Artifactory.Core.Imp.Service.Connector;

using Attributes;

internal interface IArtifactoryConnector
{
    ConnectionAttribute? TryConnect(IEnumerable<ConnectionAttribute> connectionAttributes);
}

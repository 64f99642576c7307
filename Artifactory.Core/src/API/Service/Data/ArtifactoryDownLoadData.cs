/*
 * Request input shared by every download: build hash, hardware token and target folder.
 */
namespace Artifactory.Core.API.Service.Data;

using Types.Extensions.String;

public class ArtifactoryDownLoadData
{
    private string m_BuildSha1;

    public string BuildSha1
    {
        get => m_BuildSha1;
        // The value is normalized first and must be numeric or hex. A rejected value throws
        // ArgumentException and leaves the previous hash unchanged.
        set
        {
            var hexString = value.GetHexString();

            if (!hexString.IsNumericString() && !hexString.IsHexString())
            {
                throw new ArgumentException($"{value} is not numeric or hex string");
            }

            m_BuildSha1 = hexString.RemoveHexPrefix();
        }
    }

    /// <summary>
    /// Virtual so that the WiFi request data can build a longer token.
    /// </summary>
    public virtual string HwToken { get; set; }

    public string DestinationFolder { get; set; } = string.Empty;
}

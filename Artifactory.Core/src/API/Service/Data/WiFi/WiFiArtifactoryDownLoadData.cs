/*
 * WiFi request data whose hardware token joins four parts with dashes, plus file-type switches
 * that all default to true.
 */
namespace Artifactory.Core.API.Service.Data.WiFi;

public sealed class WiFiArtifactoryDownLoadData : ArtifactoryDownLoadData
{
    public override string HwToken
    {
        // With parts A, B, C and D this reads "A-B-C-D". A null part concatenates as empty, so
        // only A set gives "A---".
        get => base.HwToken + "-" + HwStep + "-" + PhyToken + "-" + PhyStep;
        set => base.HwToken = value;
    }

    public string HwStep { get; set; }

    public string PhyToken { get; set; }

    public string PhyStep { get; set; }

    public bool UseHFiles { get; set; } = true;

    public bool UseYamlFile { get; set; } = true;

    public bool UseElfFiles { get; set; } = true;

    internal string[] UploadHAndYamlFilesIdentifiers { get; } =
    {
        "upload_official_pack_DEV_TRACE_ALL_DBG_FILES",
        "upload_official_pack_DEV_TRACE_PROTOCOL_ALL_DBG_FILES"
    };

    internal string UploadElfFilesIdentifier => "upload_official_pack_ELF_ALL_DBG_FILE";
}

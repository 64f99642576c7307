/*
 * Holds the gateway section of the configuration: deploy name, bus timeout, URL prefixes, HTML
 * paths, upload folder and port, all kept as raw strings.
 */
using Newtonsoft.Json;

namespace Wtf.Net.Api.Configuration.GateWay
{
    public sealed class GateWayConfig
    {
        /// <summary>
        /// Required.Default lets this key be absent or null without a deserialization error, which
        /// is also how the properties below behave with no Required setting.
        /// </summary>
        [JsonProperty("deploy_name", Required = Required.Default)]
        public string DeployName { get; set; }

        /// <summary>
        /// Kept as text, so a non-numeric value still deserializes without error.
        /// </summary>
        [JsonProperty("bus_resp_timeout_sec")] public string BusResponseTimeOut { get; set; }

        [JsonProperty("prefix_api")] public string PrefixApi { get; set; }

        [JsonProperty("prefix_content")] public string PrefixContent { get; set; }

        [JsonProperty("index_html")] public string IndexHtml { get; set; }

        [JsonProperty("html_root")] public string HtmlRoot { get; set; }

        [JsonProperty("upload_folder")] public string UploadFolder { get; set; }

        [JsonProperty("port")] public string Port { get; set; }
    }
}

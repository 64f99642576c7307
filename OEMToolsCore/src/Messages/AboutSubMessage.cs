/*
 * Carries the tool, Wi-Fi and Bluetooth version and address strings of an about response.
 * Newtonsoft.Json writes each one under the key in its attribute, while ToString lists them one
 * per line as "PropertyName: value" using the C# names instead.
 */
using Newtonsoft.Json;
using System.Text;

namespace OEMToolsCore.Messages;

[Serializable]
public class AboutSubMessage
{
    #region Constructors

    public AboutSubMessage()
    {
    }

    #endregion

    #region Properties

    /// <summary>
    /// JSON keys differ from the property names (ToolVersion travels as "version"), so renaming a
    /// property leaves the wire format unchanged.
    /// </summary>
    [JsonProperty("version")]
    public string ToolVersion { get; set; } = string.Empty;

    [JsonProperty("wifiFWVersion")]
    public string WifiFWVersion { get; set; } = string.Empty;

    [JsonProperty("wifiDriverVersion")]
    public string WifiDriverVersion { get; set; } = string.Empty;

    [JsonProperty("wifiUscVersion")]
    public string WifiUscVersion { get; set; } = string.Empty;

    [JsonProperty("macAddress")]
    public string MacAddress { get; set; } = string.Empty;

    [JsonProperty("oemVersion")]
    public string OemVersion { get; set; } = string.Empty;

    [JsonProperty("btFwVersion")]
    public string BluetoothFwVersion { get; set; } = string.Empty;

    [JsonProperty("btUscVersion")]
    public string BluetoothUscVersion { get; set; } = string.Empty;

    [JsonProperty("btPatchNumber")]
    public string BluetoothPatchNumber { get; set; } = string.Empty;

    [JsonProperty("btBDAddress")]
    public string BluetoothBDAddress { get; set; } = string.Empty;

    #endregion

    #region Public Methods

    /// <summary>
    /// Every field starts as an empty string, so a field that was never set prints as just
    /// "MacAddress: ", and each line ends with the platform newline from AppendLine.
    /// </summary>
    public override string ToString()
    {
        var stringBuilder = new StringBuilder();

        stringBuilder.AppendLine($"{nameof(ToolVersion)}: {ToolVersion}");
        stringBuilder.AppendLine($"{nameof(WifiFWVersion)}: {WifiFWVersion}");
        stringBuilder.AppendLine($"{nameof(WifiDriverVersion)}: {WifiDriverVersion}");
        stringBuilder.AppendLine($"{nameof(WifiUscVersion)}: {WifiUscVersion}");
        stringBuilder.AppendLine($"{nameof(MacAddress)}: {MacAddress}");
        stringBuilder.AppendLine($"{nameof(OemVersion)}: {OemVersion}");
        stringBuilder.AppendLine($"{nameof(BluetoothFwVersion)}: {BluetoothFwVersion}");
        stringBuilder.AppendLine($"{nameof(BluetoothUscVersion)}: {BluetoothUscVersion}");
        stringBuilder.AppendLine($"{nameof(BluetoothPatchNumber)}: {BluetoothPatchNumber}");
        stringBuilder.AppendLine($"{nameof(BluetoothBDAddress)}: {BluetoothBDAddress}");

        return stringBuilder.ToString();
    }

    #endregion
}

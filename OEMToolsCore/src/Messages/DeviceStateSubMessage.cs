/*
 * Describes an adapter's state for sending as JSON. The constructor stores the Wi-Fi and Bluetooth
 * connection flags and picks three display names from the hardware type. The XML path, loaded flag
 * and error text start empty or false and are filled through their public setters afterwards. The
 * name properties have private setters, so only the constructor chooses them, and ToString prints
 * every field one per line as "PropertyName: value".
 */
using Newtonsoft.Json;
using OEMToolsCore.Enums;
using System.Text;

namespace OEMToolsCore.Messages;

[Serializable]
public class DeviceStateSubMessage
{
    /// <summary>
    /// DeviceName is the family name, ShortDeviceName a short tag and LongDeviceName the full
    /// adapter name; all three stay empty unless the switch matches.
    /// </summary>
    [JsonProperty("deviceName")]
    public string DeviceName { get; private set; } = string.Empty;

    [JsonProperty("shortDeviceName")]
    public string ShortDeviceName { get; private set; } = string.Empty;

    [JsonProperty("longDeviceName")]
    public string LongDeviceName { get; private set; } = string.Empty;

    /// <summary>
    /// The constructor sets this, but it is publicly settable, so a holder can update the
    /// connection status later without building a new instance.
    /// </summary>
    [JsonProperty("connectedViaWifi")]
    public bool IsConnectedViaWifi { get; set; }

    [JsonProperty("connectedViaBluetooth")]
    public bool IsConnectedViaBluetooth { get; set; }

    /// <summary>
    /// LoadedXmlPath, IsXmlLoaded and XmlLoadErrMsg are never set by this class and keep their
    /// defaults until a caller assigns them.
    /// </summary>
    [JsonProperty("loadedXmlPath")]
    public string LoadedXmlPath { get; set; } = string.Empty;

    [JsonProperty("isXmlLoaded")]
    public bool IsXmlLoaded { get; set; }

    /// <summary>
    /// Unlike the other keys, this one starts with a capital X, and readers of the JSON must use
    /// that exact spelling.
    /// </summary>
    [JsonProperty("XmlLoadErrMsg")]
    public string XmlLoadErrMsg { get; set; } = string.Empty;


    public DeviceStateSubMessage(HwType hwType, bool isWifiConnected, bool isBluetoothConnected)
    {
        IsConnectedViaWifi = isWifiConnected;

        IsConnectedViaBluetooth = isBluetoothConnected;
        // There is no default case, so a hardware type missing from the switch leaves all three
        // names empty without error; for example, HwType.Thunder1 sets "Thunder1" and "ThP1".
        switch (hwType)
        {

            // Two enum values share one case, so Lightning1 and Lightning are reported with
            // identical names.
            case HwType.Lightning1:
            case HwType.Lightning:
                DeviceName = "Lightning";
                ShortDeviceName = "LnP";
                LongDeviceName = "Intel(R) Wireless-AC 8260";
                break;

            case HwType.Snowfield1:
            case HwType.Snowfield:
                DeviceName = "Snowfield";
                ShortDeviceName = "SfP";
                LongDeviceName = "Intel(R) Wireless-AC 8260";
                break;

            case HwType.Windstorm:
                DeviceName = "Windstorm";
                ShortDeviceName = "WsP";
                LongDeviceName = "Intel(R) Wireless-AC 8265";
                break;

            case HwType.Thunder:
                DeviceName = "Thunder";
                ShortDeviceName = "ThP";
                LongDeviceName = "Intel(R) Wireless-AC 9260";
                break;

            case HwType.Thunder1:
                DeviceName = "Thunder1";
                ShortDeviceName = "ThP1";
                LongDeviceName = "Intel(R) Wireless-AC 9270";
                break;

            case HwType.Jefferson:
                DeviceName = "Jefferson";
                ShortDeviceName = "JfP";
                LongDeviceName = "Intel(R) Wireless-AC 9560";
                break;

            case HwType.Jefferson1:
                DeviceName = "Jefferson1";
                ShortDeviceName = "JfP1";
                LongDeviceName = "Intel(R) Wireless-AC 9461";
                break;

            // Jefferson1D reuses Jefferson1's device and short names and differs only in the long
            // name, so the short name alone cannot tell the two apart.
            case HwType.Jefferson1D:
                DeviceName = "Jefferson1";
                ShortDeviceName = "JfP1";
                LongDeviceName = "Intel(R) Wireless-AC 9462";
                break;

            case HwType.Harrison:
                DeviceName = "Harrison";
                ShortDeviceName = "HrP";
                LongDeviceName = "Intel(R) Wi-Fi 6 AX201 160MHz";
                break;

            // Harrison1D gets its own device name but shares the "HrP" short name with Harrison.
            case HwType.Harrison1D:
                DeviceName = "Harrison1";
                ShortDeviceName = "HrP";
                LongDeviceName = "Intel(R) Wi-Fi 6 AX101";
                break;

            case HwType.Johnson:
                DeviceName = "Johnson";
                ShortDeviceName = "JnP";
                LongDeviceName = "Intel(R) Wi-Fi 6 AX203";
                break;

            case HwType.Cyclone:
                DeviceName = "Cyclone";
                ShortDeviceName = "CcP";
                LongDeviceName = "Intel(R) Wi-Fi 6 AX200 160MHz";
                break;

            case HwType.Garfield2:
                DeviceName = "Garfield2";
                ShortDeviceName = "GfP2";
                LongDeviceName = "Intel(R) Wi-Fi 6 AX211 160MHz";
                break;

            case HwType.Garfield4:
                DeviceName = "Garfield4";
                ShortDeviceName = "GfP4";
                LongDeviceName = "Intel(R) Wi-Fi 6 AX411 160MHz";
                break;

            case HwType.Monroe:
                DeviceName = "Monroe";
                ShortDeviceName = "MrP";
                LongDeviceName = "Intel(R) Wi-Fi 6E AX221 160MHz";
                break;

            case HwType.Sunny:
                DeviceName = "Sunny";
                ShortDeviceName = "SuP";
                LongDeviceName = "Intel(R) Wireless-AX 22560";
                break;

            case HwType.Typhoon:
                DeviceName = "Typhoon";
                ShortDeviceName = "TyP";
                LongDeviceName = "Intel(R) Wi-Fi 6 AX210 160MHz";
                break;

            case HwType.Madison:
                DeviceName = "Madison";
                ShortDeviceName = "MsP";
                LongDeviceName = "Intel(R) Wi-Fi 6 AX204 160MHz";
                break;

            case HwType.Fillmore2:
                DeviceName = "Fillmore2";
                ShortDeviceName = "FmP2";
                LongDeviceName = "Intel(R) Wi-Fi 7 BE201 320MHz";
                break;

            case HwType.Fillmore4:
                DeviceName = "Fillmore4";
                ShortDeviceName = "FmP4";
                LongDeviceName = "Intel(R) Wi-Fi 7 BE401 320MHz";
                break;

            case HwType.Gale:
                DeviceName = "Gale";
                ShortDeviceName = "GaP";
                LongDeviceName = "Intel(R) Wi-Fi 7 BE200 320MHz";
                break;

            case HwType.Misty:
                DeviceName = "Misty";
                ShortDeviceName = "MtP";
                LongDeviceName = "Intel(R) Wi-Fi 7 BE202 160MHz";
                break;

            // Cleavland and Cedar are listed but set nothing, which gives the same empty names as
            // an unlisted type.
            case HwType.Cleavland:
            case HwType.Cedar:
                break;
        }
    }

    /// <summary>
    /// The text order differs from declaration order: connection flags come first, then names, then
    /// XML load details.
    /// </summary>
    public override string ToString()
    {
        var stringBuilder = new StringBuilder();

        stringBuilder.AppendLine($"{nameof(IsConnectedViaWifi)}: {IsConnectedViaWifi}");
        stringBuilder.AppendLine($"{nameof(IsConnectedViaBluetooth)}: {IsConnectedViaBluetooth}");
        stringBuilder.AppendLine($"{nameof(DeviceName)}: {DeviceName}");
        stringBuilder.AppendLine($"{nameof(ShortDeviceName)}: {ShortDeviceName}");
        stringBuilder.AppendLine($"{nameof(LongDeviceName)}: {LongDeviceName}");
        stringBuilder.AppendLine($"{nameof(LoadedXmlPath)}: {LoadedXmlPath}");
        stringBuilder.AppendLine($"{nameof(IsXmlLoaded)}: {IsXmlLoaded}");
        stringBuilder.AppendLine($"{nameof(XmlLoadErrMsg)}: {XmlLoadErrMsg}");

        return stringBuilder.ToString();
    }

}

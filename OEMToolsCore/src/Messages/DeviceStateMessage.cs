using OEMToolsCore.Enums;

namespace OEMToolsCore.Messages;


/// <summary>
/// Device State message that contains the device state.
/// </summary>
[Serializable]
public class DeviceStateMessage :
     MessageBase<DeviceStateSubMessage>
{
    #region Private Fields

    /// <summary>
    /// The value written to the "type" field for state responses.
    /// </summary>
    private const string RESPONSE_TYPE = "Device State";

    #endregion

    #region Constructors

    /// <summary>
    /// Initializes a new instance of the <see cref="DeviceStateMessage"/> class.
    /// </summary>
    /// <param name="hwType">Hw Type.</param>
    /// <param name="isWifiConnected">Is Wifi Connected.</param>
    /// <param name="isBluetoothConnected">Is Bluetooth Connected.</param>
    public DeviceStateMessage(HwType hwType, bool isWifiConnected, bool isBluetoothConnected)
    : base(RESPONSE_TYPE)
    {
        Data = new DeviceStateSubMessage(hwType, isWifiConnected, isBluetoothConnected);
    }

    #endregion

    #region Public Methods

    public override string ToString()
    {
        // Data is assigned in the constructor, but its protected setter allows a subclass to clear
        // it later.
        if (Data == null)
        {
            return string.Empty;
        }

        return Data.ToString();
    }

    #endregion
}

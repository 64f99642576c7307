using CommandLine;

namespace OEMToolsCore;

/// <summary>
///     OEM Tool Options.
/// </summary>
public class OemOptions
{
    /// <summary>
    ///     Connect option
    /// </summary>
    [Option('c', "connectBin", Required = false, HelpText = "Connect to device.")]
    public bool Connect { get; set; }

    /// <summary>
    ///     Disconnect option.
    /// </summary>
    [Option('d', "disconnectBin", Required = false, HelpText = "Disconnect from device.")]
    public bool Disconnect { get; set; }

    /// <summary>
    ///     About Device option.
    /// </summary>
    [Option('b', "about", Required = false, HelpText = "Get information about device.")]
    public bool About { get; set; }

    /// <summary>
    ///     Device State.
    /// </summary>
    [Option('g', "getDeviceState", Required = false, HelpText = "Get device state.")]
    public bool GetDeviceState { get; set; }

    /// <summary>
    ///     Exit app.
    /// </summary>
    [Option("Exit", Required = false, HelpText = "Exit app")]
    public bool Exit { get; internal set; }
}

using OEMToolsCore.Enums;
using OEMToolsCore.Logger;
using OEMToolsCore.Messages;

namespace OEMToolsCore.Device.Handlers;

/// <summary>
/// A single shared instance built from the logger passed on the first call.
/// </summary>
public class BasicDeviceHandler : DeviceHandler, IDeviceHandler
{
    /// <summary>
    /// Get the singleton instance.
    /// </summary>
    /// <param name="logger">Logger instance.</param>
    /// <returns>Singleton instance.</returns>
    public static BasicDeviceHandler Instance(ILogger logger)
    {
        // Later calls return the existing instance and ignore their logger argument.
        return _instance ?? (_instance = new BasicDeviceHandler(logger));
    }

    #region Private Ctor

    /// <summary>
    /// Initializes a new instance of the <see cref="BasicDeviceHandler"/> class.
    /// </summary>
    /// <param name="logger">Logger instance.</param>
    private BasicDeviceHandler(ILogger logger)
    : base(logger)
    {
    }

    #endregion

    #region Private Fields

    // The singleton instance.
    private static BasicDeviceHandler? _instance;

    #endregion
}

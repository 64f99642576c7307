using WiFi.Core.Api.Service.Windows.Data;

namespace WiFi.Core.Api.Service.Register
{
    /// <summary>
    /// Access to periphery registers, either indirectly or through driver commands.
    /// </summary>
    public interface IPeripheryRegisterService : System.IDisposable
    {
        /// <summary>
        ///     Read DEV_INDIRECT_RD data from register
        /// </summary>
        /// <param name="registerAddress"></param>
        /// <returns></returns>
        WiFiDriverValueTypeDataResponse<uint> ReadPeriphRegisterIndirect(uint registerAddress);

        /// <summary>
        ///     Write to DEV_INDIRECT_WR register data
        /// </summary>
        /// <param name="registerAddress"></param>
        /// <param name="data"></param>
        /// <returns></returns>
        WiFiDriverValueTypeDataResponse<bool> WriteToPeriphRegisterIndirect(uint registerAddress, uint data);

        /// <summary>
        /// The command-based versions of the indirect register read and write above.
        /// </summary>
        WiFiDriverValueTypeDataResponse<uint> ReadPeriphRegisterCommand(uint registerAddress);
        WiFiDriverValueTypeDataResponse<bool> WriteToPeriphRegisterCommand(uint registerAddress, uint data);
    }
}

using WiFi.Core.Api.Service.Info.Data;

namespace WiFi.Core.Api.Service.Info
{
    /// <summary>
    /// Hardware and firmware information from the adapter.
    /// </summary>
    public interface IWiFiInfoService :System.IDisposable
    {
        HwInfo GetHwInfo();
        /// <summary>
        ///     Get fw build tag
        /// </summary>
        /// <returns></returns>
        string GetFwBuildTag();
    }
}

using WiFi.Core.Api.Service.HostCommand.Data;
using WiFi.Core.Api.Service.Windows.Data;
using PResponseObj = WiFi.Core.Api.Service.Windows.Data.WiFiDriverRefTypeDataResponse<object>;

namespace WiFi.Core.Api.Service.HostCommand
{
    /// <summary>
    /// Sends a host command to the driver and returns the reply as responseTypeObj inside a
    /// response wrapper.
    /// </summary>
    public interface IHostCommandService
    {
        /// <summary>
        ///     Send Host Command To WiFi Driver 
        /// </summary>
        /// <typeparam name="TResponseType"></typeparam>
        /// <typeparam name="THostCommandType"></typeparam>
        /// <param name="hostCommand"></param>
        /// <param name="responseTypeObj"></param>
        /// <returns></returns>
        WiFiDriverRefTypeDataResponse<TResponseType> SendHostCommand<TResponseType, THostCommandType>(HostCommandData<THostCommandType> hostCommand, TResponseType responseTypeObj) where THostCommandType : class where TResponseType : class;
    }
}

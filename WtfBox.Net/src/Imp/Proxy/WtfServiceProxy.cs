using System;
using Wtf.Net.Adapter;
using Wtf.Net.Imp.Utility;
using WtfPlugin.Net.Api.Service.Proxy;
using WtfPlugin.Net.Api.Service.Proxy.Data;

namespace Wtf.Net.Imp.Proxy
{
    /// <summary>
    /// Calls the endpoints of one named service through the runtime; a failure comes back in
    /// CallReturnData, never as an exception.
    /// </summary>
    internal class WtfServiceProxy : IWtfServiceProxy
    {
        private readonly IntPtr m_WtfNativeHandle;
        private readonly string m_ServiceName;

        internal WtfServiceProxy(IntPtr wtfNativeHandle, string serviceName)
        {
            m_WtfNativeHandle = wtfNativeHandle;
            m_ServiceName = serviceName;
        }

        /// <summary>
        /// The reply is read as a string and discarded, along with any error it reports.
        /// </summary>
        public void Call<TMessageType>(string endPointUrl, TMessageType message) =>
            Call<string, TMessageType>(endPointUrl, message);

        public CallReturnData<TReturnType> Call<TReturnType, TMessageType>(string endPointUrl, TMessageType message) =>
            Call<TReturnType, TMessageType>(new CallData { EndPointUrl = endPointUrl }, message);

        public CallReturnData<TReturnType> Call<TReturnType, TMessageType>(CallData callData, TMessageType message)
        {
            var callReturnData = new CallReturnData<TReturnType>();
            try
            {
                // CallTimeOut goes to the runtime unchanged; the overload taking only an endpoint
                // leaves it at its default.
                var passed = WtfNativeAdapter.CallActor(m_WtfNativeHandle, m_ServiceName, callData.EndPointUrl,
                    WtfDataConverter.ToText(message), callData.CallTimeOut, out var result);
                // On failure the runtime puts its error text in the same out value that carries
                // the reply on success.
                callReturnData.HasError = !passed;
                if (passed)
                    callReturnData.Data = WtfDataConverter.FromText<TReturnType>(result);
                else
                    callReturnData.ErrorMessage = result;
            }
            catch (Exception ex)
            {
                // Conversion errors on either side, such as JSON that does not fit TReturnType,
                // end up here instead of reaching the caller.
                callReturnData.HasError = true;
                callReturnData.ErrorMessage = ex.Message;
            }

            return callReturnData;
        }
    }
}

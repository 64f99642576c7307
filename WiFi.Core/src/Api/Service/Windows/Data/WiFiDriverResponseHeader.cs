/*
 * Outcome of a driver call: a success flag, a numeric error code, a message and a result size.
 */
namespace WiFi.Core.Api.Service.Windows.Data
{
    public class WiFiDriverResponseHeader
    {
        public bool Result { get; set; }

        public uint ErrorCode { get; set; }

        public string ErrorMessage { get; set; }

        public uint ResultSize { get; set; }
    }
}

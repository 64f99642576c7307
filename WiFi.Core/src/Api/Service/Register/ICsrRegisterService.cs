using WiFi.Core.Api.Service.Windows.Data;

namespace WiFi.Core.Api.Service.Register
{
    /// <summary>
    /// Access to CSR registers.
    /// </summary>
    public interface ICsrRegisterService: System.IDisposable
    {
        /// <summary>
        ///     Read CSR register
        /// </summary>
        /// <param name="csrRegisterAddress"></param>
        /// <returns></returns>
        WiFiDriverValueTypeDataResponse<uint> ReadCsrRegister(uint csrRegisterAddress);
        /// <summary>
        ///     Write CSR register
        /// </summary>
        /// <param name="csrRegisterAddress"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        WiFiDriverValueTypeDataResponse<bool> WriteCsrRegister(uint csrRegisterAddress, uint value);
        /// <summary>
        /// Read-modify-write of a CSR register: it reads the register, changes it using value, and
        /// writes the result back.
        /// </summary>
        WiFiDriverValueTypeDataResponse<bool> ReadModifyWriteCsrRegister(uint csrRegisterAddress, uint value);
    }
}

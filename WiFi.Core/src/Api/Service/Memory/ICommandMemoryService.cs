using System.Collections.Generic;
using WiFi.Core.Api.Service.Windows.Data;

namespace WiFi.Core.Api.Service.Memory
{
    /// <summary>
    /// Reads and writes memory through driver commands, one method per processor region.
    /// </summary>
    public interface ICommandMemoryService
    {
        /// <summary>
        ///     Read from memory LMAC1
        /// </summary>
        /// <param name="address"></param>
        /// <param name="size"></param>
        /// <returns></returns>
        WiFiDriverRefTypeDataResponse<IEnumerable<byte>> ReadMemoryLmac1(uint address, uint size);
        /// <summary>
        ///     Read from memory LMAC2
        /// </summary>
        /// <param name="address"></param>
        /// <param name="size"></param>
        /// <returns></returns>
        WiFiDriverRefTypeDataResponse<IEnumerable<byte>> ReadMemoryLmac2(uint address, uint size);
        /// <summary>
        ///     Read from memory UMAC
        /// </summary>
        /// <param name="address"></param>
        /// <param name="size"></param>
        /// <returns></returns>
        WiFiDriverRefTypeDataResponse<IEnumerable<byte>> ReadMemoryUmac(uint address, uint size);

        /// <summary>
        ///     Write LMAC1 data to memory
        /// </summary>
        /// <param name="address">Target memory adress</param>
        /// <param name="data">data</param>
        /// <returns></returns>
        WiFiDriverValueTypeDataResponse<bool> WriteToMemoryLmac1(uint address,IEnumerable<byte> data);
        /// <summary>
        ///     Write LMAC2 data to memory
        /// </summary>
        /// <param name="address">Target memory adress</param>
        /// <param name="data">data</param>
        /// <returns></returns>
        WiFiDriverValueTypeDataResponse<bool> WriteToMemoryLmac2(uint address,IEnumerable<byte> data);
        /// <summary>
        ///     Write UMAC data to memory
        /// </summary>
        /// <param name="address">Target memory adress</param>
        /// <param name="data">data</param>
        /// <returns></returns>
        WiFiDriverValueTypeDataResponse<bool> WriteToMemoryUmac(uint address,IEnumerable<byte> data);

    }
}

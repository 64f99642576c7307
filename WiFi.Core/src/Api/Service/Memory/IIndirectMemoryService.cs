using System;
using System.Collections.Generic;
using WiFi.Core.Api.Service.Windows.Data;

namespace WiFi.Core.Api.Service.Memory
{
    /// <summary>
    /// Reads and writes memory through indirect register access.
    /// </summary>
    public interface IIndirectMemoryService : IDisposable
    {
        /// <summary>
        /// Read from registers
        /// </summary>
        /// <param name="address"></param>
        /// <param name="size"></param>
        /// <returns></returns>
        WiFiDriverRefTypeDataResponse<IEnumerable<byte>> ReadMemory(uint address, uint size);
        
        /// <summary>
        /// Write data to memory
        /// </summary>
        /// <param name="address"></param>
        /// <param name="data"></param>
        /// <returns></returns>
        WiFiDriverValueTypeDataResponse<bool> WriteToMemory(uint address, IEnumerable<byte> data);
    }
}

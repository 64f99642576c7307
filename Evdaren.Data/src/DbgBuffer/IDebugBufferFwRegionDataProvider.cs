using System.Collections.Generic;
using Evdaren.Data.Memory.Special;

namespace Evdaren.Data.DbgBuffer
{
    public interface IDebugBufferFwRegionDataProvider
    {
        /// <summary>
        /// Parses the payload that follows the special device memory header.
        /// </summary>
        IDebugBufferFwRegionData GetDebugBufferFwRegionData(SpecialDeviceMemoryData specialDeviceMemoryData, IEnumerable<byte> data);

        /// <summary>
        /// Writes the special device memory header and the payload.
        /// </summary>
        IEnumerable<byte> GetDebugBufferFwTlvData(IDebugBufferFwRegionData bufferFwRegionData);
    }
}

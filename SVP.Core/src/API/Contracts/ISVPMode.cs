using Mvc.Core.API.Model;

namespace SVP.Core.API.Contracts
{
    /// <summary>
    /// Summary description for ISVPMode.
    /// </summary>
    public interface ISVPMode : IModel
    {
        /// <summary>
        /// Concrete implementation to Open the device
        /// </summary>
        bool OpenDevice();
        /// <summary>
        /// Concrete implementation to Close the device.
        /// </summary>
        void CloseDevice();

        /// <summary>
        /// Concrete implementation to Configure the DBGI (set registers in FPGA).
        /// </summary>
        void ConfigureDBGI();

        /// <summary>
        /// Concrete implementation for reading the DBGI.
        /// </summary>
        void ReadDBGI(out byte[] dbgi_buffer);

        /// <summary>
        /// Concrete implmentation to read the memory
        /// </summary>
        /// <param name="address">The address.</param>
        /// <param name="size">The size.</param>
        /// <param name="dataBytes">The data bytes.</param>
        /// <returns></returns>
        bool ReadMemory(uint address, uint size, byte[] dataBytes);

        /// <summary>
        /// Concrete implementation to write to the memory
        /// </summary>
        /// <param name="address">The address.</param>
        /// <param name="size">The size.</param>
        /// <param name="dataBytes">The data bytes.</param>
        /// <returns></returns>
        bool WriteMemory(uint address, uint size, byte[] dataBytes);
    }
}

using Mvc.Core.API.Model;
using System;

namespace SVP.Core.API.Contracts
{
    /// <summary>
    /// Summary description for ISVPModel.
    /// </summary>
    public interface ISVPModel : IModel
    {
        /// <summary>
        /// Initialises the progress bar.
        /// </summary>
        /// <param name="initialCount">The initial count.</param>
        void StartProgress(UInt32 initialCount);

        /// <summary>
        /// Updates the progress bar.
        /// </summary>
        /// <param name="progressCount">The progress count.</param>
        void UpdateProgress(UInt32 progressCount);

        /// <summary>
        /// Stops the progress bar.
        /// </summary>
        void StopProgress();


        /// <summary>
        /// Implementaion to open device.
        /// </summary>
        /// <returns></returns>
        bool OpenDevice(string mode);
        /// <summary>
        /// Implementation to close device.
        /// </summary>
        void CloseDevice(string mode);

        /// <summary>
        /// Implementation to configure DBGI.
        /// </summary>
        void ConfigureDBGI(string mode);

        /// <summary>
        /// Implementation to read DBGI.
        /// </summary>
        void ReadDBGI(out byte[] dbgi_buffer, string mode);

        /// <summary>
        /// A size of 1 reads or writes a single register byte; any other size is a byte count using
        /// auto-increment addressing.
        /// </summary>
        bool ReadMemory(uint address, uint size, byte[] dataBytes, string mode);

        /// <summary>
        /// The result is false on any failure, with no detail given, and the device must already be
        /// open through OpenDevice.
        /// </summary>
        bool WriteMemory(uint address, uint size, byte[] dataBytes, string mode);
    }
}

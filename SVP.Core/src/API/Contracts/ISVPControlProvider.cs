using Mvc.Core.API.Model;
using System;

namespace SVP.Core.API.Contracts
{
    /// <summary>
    /// Summary description for ISVPControlProvider.
    /// </summary>
    public interface ISVPControlProvider : IModel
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
        /// ConfigureDBGI and ReadDBGI each open the device for the named mode; only ReadDBGI closes
        /// it afterwards.
        /// </summary>
        void ConfigureDBGI(string mode);

        byte[] ReadDBGI(string mode);

        /// <summary>
        /// OutputDBGI writes the buffer from the most recent ReadDBGI and does nothing when that
        /// buffer is null.
        /// </summary>
        void OutputDBGI(string filePath);
    }
}

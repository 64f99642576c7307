using System;

using System.IO;
using System.Diagnostics;
using SVP.Core.API.Contracts;
using Mvc.Core.API.Core.Container;
using Mvc.Core.API.Model.Attributes;
using Mvc.Core.API.Model;

namespace SVP.Core
{
    [ModelItem("SVPControlProvider")]
    public class SVPControlProvider : ISVPControlProvider
    {
        /// <summary>
        /// Stores the Mvc Container object
        /// </summary>
        private IMvcItemContainer m_MvcItemContainer;
        /// <summary>
        /// Stores the SVPModel object
        /// </summary>
        private ISVPModel m_SVPModel;

        /// <summary>
        /// stores the buffer form the DBGI
        /// </summary>
        private byte[] dbgi_buffer;  

        /// <summary>
        /// Binds the specified MVC item container.
        /// </summary>
        /// <param name="mvcItemContainer">The MVC item container.</param>
        public void OnBind(IMvcItemContainer mvcItemContainer)
        {
            m_MvcItemContainer = mvcItemContainer;
            m_SVPModel = m_MvcItemContainer.GetModelItem<ISVPModel>("SVPModel");
        }

        /// <summary>
        /// This only opens the device and arms the capture; the device is left open, and the FIFO
        /// is not cleared.
        /// </summary>
        public void ConfigureDBGI(string mode)
        {
            // initiate the capture, this will not clear the fifo
            if (m_SVPModel.OpenDevice(mode))
            {
                m_SVPModel.ConfigureDBGI(mode);
            }
        }

        /// <summary>
        /// The device is closed even when it failed to open. If nothing was read, the buffer from
        /// the previous capture is returned unchanged.
        /// </summary>
        public byte[] ReadDBGI(string mode)
        {
             if (m_SVPModel.OpenDevice(mode))
            {
                m_SVPModel.ReadDBGI(out dbgi_buffer, mode);
            }
            m_SVPModel.CloseDevice(mode);

            return dbgi_buffer;
        }

        /// <summary>
        /// Gets an appropriate hw type for this specific chip.
        /// </summary>
        private string GetHwType( )
        {
            return "0x00000037";
        }
        /// <summary>
        /// Writes to the file.
        /// </summary>
        /// <param name="fileFullPath">The file full path.</param>
        /// <param name="buffer">The buffer.</param>
        /// <returns></returns>
        private bool WriteToFile(string fileFullPath, byte[] buffer)
        {
            if (buffer == null)
            {
                return false;
            }

            Directory.CreateDirectory(Path.GetDirectoryName(fileFullPath));

            // WritePointer is given in 4-byte words, and each word is then written as one
            // hexadecimal line, read little-endian.
            var stream = new StreamWriter(fileFullPath);
            try
            {
                stream.WriteLine("WritePointer=0x" + (buffer.Length / 4).ToString("X8"));
                stream.WriteLine("WrapCount=0x00000000");
                stream.WriteLine("HwType=" + GetHwType());
                stream.WriteLine("TriggerReason=6050");
                stream.WriteLine(String.Empty);
                byte[] readBuffer = new byte[4];
                // for all remaining Words...
                for (uint i = 0; i < buffer.Length; i = i + 4)
                {
                    Array.Clear(readBuffer, 0, 4);
                    // A final partial word is zero-padded; for example, a 6-byte buffer writes its
                    // last 2 bytes plus two zero bytes.
                    Array.Copy (buffer, i, readBuffer, 0, (buffer.Length -i ) > 4 ? 4 : buffer.Length -i);
                    Int32 value = BitConverter.ToInt32( readBuffer, 0);


                    stream.WriteLine("0x" + value.ToString("X8"));
                }
            }
            catch
            {
            }
            finally
            {
                stream.Close();
            }
            return true;
        }

        /// <summary>
        /// Outputs the DBGI to a file.
        /// </summary>
        /// <param name="filePath">The file path.</param>
        public void OutputDBGI( string filePath)
        {
            // The folder is opened in Explorer only when there is a captured buffer, which makes
            // this Windows-only.
            if (WriteToFile(filePath, dbgi_buffer))
            {

                ProcessStartInfo fileinfo = new ProcessStartInfo("Explorer.exe", Path.GetDirectoryName(filePath));
                fileinfo.WindowStyle = ProcessWindowStyle.Normal;
                Process.Start(fileinfo);
            }
        }

        /// <summary>
        /// Initialises the progress bar.
        /// </summary>
        /// <param name="initialCount">The initial count.</param>
        public void StartProgress(uint initialCount)
        {
        }

        /// <summary>
        /// Updates the progress bar.
        /// </summary>
        /// <param name="progressCount">The progress count.</param>
        public void UpdateProgress(uint progressCount)
        {
        }

        /// <summary>
        /// Stops the progress bar.
        /// </summary>
        public void StopProgress()
        {
        }

    }
}

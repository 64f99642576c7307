/*
 * Owns a StreamWriter on the output file, exposes it as a TextWriter and closes it on Dispose. Any
 * failure to open the file is rethrown as a FileLoadException naming the path.
 */
using System;
using System.IO;

namespace LdbgParser.FileAccess
{
    internal class LdbgParserFileWriter : IDisposable
    {
        readonly StreamWriter m_StreamWriter;

        internal LdbgParserFileWriter(string outputFilePath)
        {
            try
            {
                m_StreamWriter = new StreamWriter(outputFilePath);
            }
            catch (Exception)
            {
                throw new FileLoadException("Could not create output file " + outputFilePath);
            }
        }

        /// <summary>
        /// Writes go through this shared writer; Dispose of this object is what closes it.
        /// </summary>
        internal TextWriter TextWriter => m_StreamWriter;

#pragma warning disable CA1063 // Implement IDisposable Correctly
        public void Dispose()
#pragma warning restore CA1063 // Implement IDisposable Correctly
        {
            using (m_StreamWriter)
            {
                m_StreamWriter?.Close();
            }
        }
    }
}

/*
 * Wraps a text reader over an input file and strips a hex prefix from each line it returns.
 * SavePreprocess writes preprocessed text next to the current file, under the current path plus
 * ".prep" and the suffix, and then points the reader at that new file. Dispose closes whichever
 * reader is current. It deletes the file on disk only when SavePreprocess has run, and then only
 * the most recent preprocessed file.
 */
using System;
using System.IO;
using Types.Extensions.String;

namespace LdbgParser.FileAccess
{
    internal class LdbgParserFileReader : IDisposable
    {
        StreamReader m_TextReader;
        string m_InputFilePath;
        readonly string m_PreprocessSuffix;
        /// <summary>
        /// Set only after SavePreprocess has moved m_InputFilePath to a derived file; Dispose
        /// relies on it to decide whether the current path may be deleted.
        /// </summary>
        bool m_HasOriginalInputFileOverriden;

        internal LdbgParserFileReader(string inputFilePath, string preprocessSuffix = "")
        {
            try
            {
                m_PreprocessSuffix = preprocessSuffix;
                m_TextReader = new StreamReader(inputFilePath);
                m_InputFilePath = inputFilePath;
            }
            catch (Exception)
            {
               // The underlying exception is dropped, so every failure here, such as a missing
               // file or a bad path, reaches the caller as this FileLoadException naming the path.
               throw new FileLoadException("Could not create input file " + inputFilePath);
            }
            m_HasOriginalInputFileOverriden = false;
        }

        internal string? ReadLine()
        {
            var readLine = m_TextReader.ReadLine();
            // Lines that begin with the prefix StartsWithHexPrefix recognizes lose it; other lines
            // pass through unchanged.
            if(readLine.StartsWithHexPrefix())
            {
                readLine = readLine.RemoveHexPrefix();
            }
            return readLine;
        }

        internal void SavePreprocess(string inputPreProcessed)
        {
            // The suffix is appended to the current path, not the original, so a second call
            // chains: "log.txt" becomes "log.txt.prepX", then "log.txt.prepX.prepX" with suffix
            // "X".
            m_InputFilePath = $"{m_InputFilePath}.prep{m_PreprocessSuffix}".AlignFilePathToLongPath();
            using (var outWriter = new StreamWriter(m_InputFilePath))
            {
                outWriter.Write(inputPreProcessed);
            }
            // The old reader is closed only after the new file is fully written; the new reader
            // starts at the beginning of the preprocessed text.
            m_TextReader.Close();
            m_TextReader = new StreamReader(m_InputFilePath);
            m_HasOriginalInputFileOverriden = true;
        }

        private void Close()
        {
            m_TextReader?.Close();
        }

#pragma warning disable CA1063 // Implement IDisposable Correctly
        public void Dispose()
#pragma warning restore CA1063 // Implement IDisposable Correctly
        {
            using (m_TextReader)
            {
                Close();
            }

            // Delete failures are swallowed, so Dispose does not throw over a leftover
            // preprocessed file.
            if (m_HasOriginalInputFileOverriden)
            {
                try
                {
                    if (File.Exists(m_InputFilePath))
                        File.Delete(m_InputFilePath);
                }
                catch
                {}
            }
        }
    }
}

/*
 * Writes a fixed-column text table into a file stream; WriteHeader frames the column titles
 * between dashed lines. Each row holds the source name, date, time, low 16 bits of the id, a hex
 * value and a tag. The LogEntry-only overload takes the value from the last four payload bytes and
 * hands it to the numeric overload, while the byte-array overload prints the bytes as a hex
 * string. AutoFlush pushes each write from the writer to the FileStream.
 */
using System;
using System.IO;
using System.Linq;

using EventViewer.Core.Imp.EventLog;

using Types.Extensions.Arrays;

namespace EventViewer.Core.Imp.Logger.Table
{
    class TableLogger : ITableLogger
    {
        private const string DelimStr =     "------------------------------------------------------------------------------------------------";
        private const string HeaderStr =    "   Source   |     Date     |    Time    |  Type  |    Buffer    |  Value";
        private const string DataFormat =         "  {0}  |  {1}  |  {2}  |  {3}  |  0x{4:X8}  |  {5}";
        private const string HexStringDataFormat = "  {0}  |  {1}  |  {2}  |  {3}  |  0x{4}  |  {5}";

        private readonly StreamWriter m_Stream;

        internal TableLogger(FileStream stream)
        {
            m_Stream = new StreamWriter(stream) { AutoFlush = true };
        }

        public void WriteHeader()
        {
            m_Stream.WriteLine(DelimStr);
            m_Stream.WriteLine(HeaderStr);
            m_Stream.WriteLine(DelimStr);
        }

        public void Write(string format, params object[] args)
        {
            m_Stream.Write(format, args);
        }

        public void WriteLine(string format, params object[] args)
        {
            m_Stream.WriteLine(format, args);
        }

        public void WriteLine(LogEntry logEntry, string tag)
        {
            // Needs at least four payload bytes: with fewer, Skip keeps them all and BitConverter
            // throws. The bytes are read in machine order, so on little-endian 01 00 00 00 gives
            // 1.
            UInt32 rawData = BitConverter.ToUInt32((logEntry.Data.Skip(logEntry.Data.Length - 4).Take(4).ToArray()), 0);

            WriteLine(logEntry, rawData, tag);
        }

        public void WriteLine(LogEntry logEntry, UInt32 rawData, string tag)
        {
            var date = logEntry.Time.ToString("dd/MM/yyyy");
            var time = logEntry.Time.ToString("HH:mm:ss");

            // Id & 0xFFFF keeps the low 16 bits, so id 0x40001392 prints as 5010.
            m_Stream.WriteLine(DataFormat, logEntry.Name, date, time, logEntry.Id & 0xFFFF, rawData, tag);
        }

        public void WriteLine(LogEntry logEntry, byte[] dataBytes, string tag)
        {
            var date = logEntry.Time.ToString("dd/MM/yyyy");
            var time = logEntry.Time.ToString("HH:mm:ss");

            // The hex string is written whole, so zero nibbles at the end are kept.
            var dataHexString = dataBytes.ToHexStringFlat();

            m_Stream.WriteLine(HexStringDataFormat, logEntry.Name, date, time, logEntry.Id & 0xFFFF, dataHexString, tag);
        }

    }
}

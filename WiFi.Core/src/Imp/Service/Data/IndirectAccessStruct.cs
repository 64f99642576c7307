/*
 * Holds an address, a byte buffer and a separately stored buffer length.
 */
namespace WiFi.Core.Imp.Service.Data
{
    internal class IndirectAccessStruct
    {
        internal byte[] DataBytes { get; set; }

        internal uint BufferLength { get; set; }

        internal uint Address { get; set; }
    }
}

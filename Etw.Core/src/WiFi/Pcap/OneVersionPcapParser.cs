/*
 * Reads the radiotap header length from each buffer instead of configuration and always declares
 * link type 127.
 */
using System.Collections.Generic;
using System.Linq;

using Etw.Core.Api.Buffer;

namespace Etw.Core.WiFi.Pcap
{
    internal class OneVersionPcapParser : ZeroVersionPcapParser
    {
        internal OneVersionPcapParser(IEnumerable<EtwBuffer> buffers) :
            base(buffers)
        {
        }

        protected override IEnumerable<byte> GetPcapDataFromBuffer(EtwBuffer buffer)
        {
            // Example: length 24 at offset 16 keeps bytes 0–15, then bytes 20–43, then the frame
            // from offset 48.
            var headerData = buffer.Data.Take(16);
            var radioTapHeaderSize = System.BitConverter.ToInt32(buffer.Data, 16);
            var radioTapHeader = buffer.Data.Skip(20).Take(radioTapHeaderSize);
            var size = checked(20 + radioTapHeaderSize + 4);
            var frameData = buffer.Data.Skip(size);
            return headerData.Concat(radioTapHeader).Concat(frameData);
        }

        protected override uint GetLinkType()
        {
            return 127;
        }
    }
}

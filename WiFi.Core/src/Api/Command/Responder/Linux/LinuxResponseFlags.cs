/*
 * Decodes a four-byte flags header into single-bit flags and two packed numeric fields.
 */
namespace WiFi.Core.Api.Command.Responder.Linux
{
    public class LinuxResponseFlags
    {
        /// <summary>
        /// The numeric suffixes follow bit positions when the four bytes are read as a big-endian
        /// word: byte 0 holds bits 31–24 and byte 1 holds bits 23–16.
        /// </summary>
        bool FlagFlushRBrequest31 => (FlagsArr[0] & 0x80) != 0;
        bool FlagiIgnoreTCrequest30 => (FlagsArr[0] & 0x40) != 0;
        bool FlagFastIRQrequest29 => (FlagsArr[0] & 0x20) != 0;
        bool RadaEnabled26 => (FlagsArr[0] & 0x4) != 0;
        bool OffloadEnabled25 => (FlagsArr[0] & 0x2) != 0;
        bool RPFenabled24 => (FlagsArr[0] & 0x1) != 0;
        bool RSSenabled23 => (FlagsArr[1] & 0x80) != 0;
        bool ChecksumEnabled22 => (FlagsArr[1] & 0x40) != 0;
        /// <summary>
        /// The masks 0x10 and 0x0f together keep the low five bits of byte 1, so the result is
        /// 0–31.
        /// </summary>
        int RXqueue => ((FlagsArr[1] & 0x10) | (FlagsArr[1] & 0x0f));
        /// <summary>
        /// Puts the low six bits of byte 2 above byte 3 to make a 14-bit value; bytes 0x01 and 0x40
        /// give 0x140, which is 320.
        /// </summary>
        int RXframeSize => (FlagsArr[3] & 0xff) | ((FlagsArr[2] & 0x3f) << 8);

        readonly byte[] FlagsArr;
        public LinuxResponseFlags(byte[] flagsarr)
        {
            // The copy throws if the input is longer than four bytes, and a shorter input leaves
            // the remaining bytes zero.
            FlagsArr = new byte[4];
            flagsarr.CopyTo(FlagsArr, 0);
        }
    }
}

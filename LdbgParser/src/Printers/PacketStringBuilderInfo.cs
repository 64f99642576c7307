/*
 * Carries the packet, parser and configuration a printer needs, and tracks the last non-zero
 * timestamp so printers can tell whether it changed.
 */
using LdbgParser.Parsers;
using LdbgParser.Packets;

namespace LdbgParser.Printers
{
    public class PacketStringBuilderInfo
    {
        internal IDebugPacket Debugpacket { get; set; }
        internal IParser Parser { get; set; }
        internal ContextConfiguration Config { get; set; }
        uint m_LastKnownTimestamp;
        /// <summary>
        /// Zero is ignored and leaves both values untouched; setting 500 then 500 again makes
        /// IsTimestampNew false, and then 600 makes it true.
        /// </summary>
        internal uint LastKnownTimestamp { get => this.m_LastKnownTimestamp;
            set
            {
                if (value != 0)
                {
                    if (this.m_LastKnownTimestamp != value)
                    {
                        this.IsTimestampNew = true;
                    }
                    else
                    {
                        this.IsTimestampNew = false;
                    }

                    this.m_LastKnownTimestamp = value;
                }
            } }

        /// <summary>
        /// Starts true, so the first timestamp counts as new.
        /// </summary>
        internal bool IsTimestampNew { get; set; } = true;
    }
}

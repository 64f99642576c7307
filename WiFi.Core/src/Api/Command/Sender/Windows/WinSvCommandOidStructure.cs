/*
 * Fixed-size Windows command block holding a queue id, command id, flags and a command buffer that
 * is always CmdMaxBuff bytes long. Lengths are clamped to that size.
 */
using System;


namespace WiFi.Core.Api.Command.Sender.Windows
{
    public class WinSvCommandOidStructure
    {
        public uint QueueId { get; set; }
        public uint CmdId { get; set; }
        private uint m_CommandLength;
        public uint CommandLength
        {
            get { return m_CommandLength; }
            set { m_CommandLength = ((value <= CmdMaxBuff) ? value : CmdMaxBuff); }
        }
        public uint Flags { get; set; }
        public byte[] CmdBuf { get; set; }


        public const uint CmdMaxBuff = 0xa00;
        public const uint CommandDataLength = 3 * 4; //sizeof(QueueId + CmdId + CommandLength);
        /// <summary>
        /// 12 + 4 + 0xa00 gives 2576 bytes.
        /// </summary>
        public const uint StructureSize = CommandDataLength + 4 + CmdMaxBuff;//Including CommandBuffer and padding between QueueId + CmdId + CommandLength and CmdBuf


        public WinSvCommandOidStructure()
        {
            CmdBuf = new byte[CmdMaxBuff];

        }

        public WinSvCommandOidStructure(uint queueId, uint cmdId, uint flags, uint cmdBufLength, byte[] cmdBuf)
        {
            QueueId = queueId;
            CmdId = cmdId;
            Flags = flags;
            CommandLength = CommandDataLength;
            // Copies the smallest of cmdBuf.Length, cmdBufLength and CmdMaxBuff. A length of 100
            // with a 40-byte array copies 40, and a length of 5000 with a 3000-byte array copies
            // 2560; the rest of CmdBuf stays zero.
            var bufLength = (cmdBufLength <= CmdMaxBuff ? ((cmdBuf.Length <= cmdBufLength) ? cmdBuf.Length : (int)cmdBufLength) : (cmdBuf.Length <= CmdMaxBuff) ? cmdBuf.Length : (int)CmdMaxBuff);
            CmdBuf = new byte[CmdMaxBuff];
            Buffer.BlockCopy(cmdBuf, 0, CmdBuf, 0, bufLength);
        }
    }
}

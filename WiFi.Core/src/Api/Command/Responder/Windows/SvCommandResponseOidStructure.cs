/*
 * Mirrors the Windows response block: status, reply bytes, reply length clamped to RspMaxBuff, and
 * queue id. New instances start free with a zeroed buffer of 0xa00 bytes.
 */
namespace WiFi.Core.Api.Command.Responder.Windows
{
    class SvCommandResponseOidStructure
    {
        public RespStatus Status { get; set; }
        public byte[] ResponseBuffer { get; set; }
        uint m_ResponseBufferLength;

        public uint ResponseBufferLength
        {
            get { return m_ResponseBufferLength; }
            // Values above 0xa00 (2560) are stored as 2560, so a reported 3000 reads back as 2560.
            set { m_ResponseBufferLength = ((value <= RspMaxBuff) ? value : RspMaxBuff); }
        }
        public uint QueueId { get; set; }

        public const uint RspMaxBuff = 0xa00;
        public const int StructureSize = 0xa0c; /*RspMaxBuff + sizeof(Status) + sizeof(ResponseBufferLength) + sizeof(QueueId)*/

        public SvCommandResponseOidStructure()
        {
            ResponseBufferLength = 0;
            Status = RespStatus.RespStatusFree;
            QueueId = 0;
            ResponseBuffer = new byte[RspMaxBuff];
        }



    }
}

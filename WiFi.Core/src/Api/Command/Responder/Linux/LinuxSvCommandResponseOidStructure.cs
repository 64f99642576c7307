/*
 * Parses a raw Linux response into flags, command id, group id, sequence and payload, and records
 * whether this slot is free, full or pending.
 */
using System;

namespace WiFi.Core.Api.Command.Responder.Linux
{
    public class LinuxSvCommandResponseOidStructure
    {
        public enum RespStatus
        {
            RespStatusFree = 0x0,
            RespStatusFull = 0x1,
            RespStatusPending = 0x2
        };

        public LinuxSvCommandResponseOidStructure()
        {
            Status = RespStatus.RespStatusFree;

        }
        public RespStatus Status { get; set; }

        public LinuxResponseFlags LinuxResponseFlag;
        public byte CommandId;
        public byte GroupId;
        public byte[] Sequence;
        public byte[] data;


        /// <summary>
        /// The layout is bytes 0–3 for flags, byte 4 for the command id, byte 5 for the group id,
        /// bytes 6–7 for the sequence and byte 8 onward for the payload; a 10-byte input gives a
        /// 2-byte payload.
        /// </summary>
        public void LinuxSvCommandResponseOidStructureFill(byte[] ByteCommandResponse)
        {
            // At least nine bytes are required, so the payload is never empty; shorter input
            // throws before Status or any field changes.
            if (ByteCommandResponse.Length <= 8) throw new System.FormatException("Bad Response Format");
            Status = RespStatus.RespStatusFull;
            byte[] flagsArray = new byte[4];
            Array.Copy(ByteCommandResponse, flagsArray, 4);
            LinuxResponseFlag = new LinuxResponseFlags(flagsArray);
            CommandId = ByteCommandResponse[4];
            GroupId = ByteCommandResponse[5];
            Sequence = new byte[2];
            Array.Copy(ByteCommandResponse, 6, Sequence, 0, 2);
            data = new byte[ByteCommandResponse.Length - 8];
            Array.Copy(ByteCommandResponse, 8, data, 0, ByteCommandResponse.Length - 8);
        }
    }
}

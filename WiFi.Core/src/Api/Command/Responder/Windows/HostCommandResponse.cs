/*
 * Polls the driver with an OID query for a queued command response and deserializes the reply into
 * the caller's object. On each attempt it builds a zeroed request tagged with CommandQueueId,
 * sends it through the OID sender together with a fresh output structure, and reads that
 * structure's Status. Pending means it asks again, full means the reply buffer is ready, and free
 * ends the call with -1. The serializer turns the reply bytes after a 4-byte prefix into the given
 * T.
 */
using System;
using WiFi.Core.Api.Command.Sender.Windows;
using WiFi.Core.Api.Oids.Sender;
using WiFi.Core.Api.Serialization;
using WiFi.Core.Api.Serialization.Imp;

namespace WiFi.Core.Api.Command.Responder.Windows
{
    public class HostCommandResponse<T> : ICommandResponse<T> 
    {
        const uint OidSvResponse = 0xff11ff08;
        const uint CommandQueueId = 0x00000009;
        const int RetryTimes = 1000;

        IOidSender<SvCommandResponseOidStructure> CommandOidSender { get; set; }
        IPropertySerializer<T> PropertySerializer { get; set; }

        public HostCommandResponse()
        {
            CommandOidSender = new OidSender<SvCommandResponseOidStructure>(OidSvResponse);
            PropertySerializer = new PropertySerializer<T>();

        }
        /// <summary>
        /// Lets a caller supply the serializer; the OID sender made here is given OID number 0.
        /// </summary>
        public HostCommandResponse(IPropertySerializer<T> propertySerializer, int retries):this(new OidSender<SvCommandResponseOidStructure>(0),propertySerializer,retries)
        {

        }
        HostCommandResponse(IOidSender<SvCommandResponseOidStructure> oidSender, IPropertySerializer<T> propertySerializer,int retries)
        {
            CommandOidSender = oidSender;
            PropertySerializer = propertySerializer;
        }

        /// <summary>
        /// Returns a request with QueueId set and a ResponseBuffer of exactly RspMaxBuff bytes, all
        /// zero. It reuses the buffer the constructor already allocated.
        /// </summary>
        SvCommandResponseOidStructure FillResponseCommandOidStructure(uint commandId)
        {
            var svCmdResStruct = new SvCommandResponseOidStructure
            {
                QueueId = CommandQueueId
            };
            svCmdResStruct.ResponseBuffer = (svCmdResStruct.ResponseBuffer?.Length == SvCommandResponseOidStructure.RspMaxBuff) ? svCmdResStruct.ResponseBuffer : new byte[SvCommandResponseOidStructure.RspMaxBuff];

            Array.Clear(svCmdResStruct.ResponseBuffer, 0, (int)SvCommandResponseOidStructure.RspMaxBuff);
            return svCmdResStruct;
        }

        /// <summary>
        /// Copies ResponseBufferLength − 4 bytes, starting at offset 4, into a new array; for
        /// example, a length of 20 copies bytes 4–19. The length must be at least 4, because a
        /// smaller value gives a negative count and BlockCopy throws.
        /// </summary>
        void GetRespondedBuffer(SvCommandResponseOidStructure oidStructure,ref T data)
        {
            byte[] respondBuffer = new byte[(int)oidStructure.ResponseBufferLength];
            int startIdx = 4;
            Buffer.BlockCopy(oidStructure.ResponseBuffer, startIdx, respondBuffer, 0, (int)(oidStructure.ResponseBufferLength - startIdx));

            PropertySerializer.DeserializeObjectFromByteArray(data, respondBuffer);
        }

        /// <summary>
        /// The caller reads Status and the buffer from the returned output structure, and the
        /// sender's return value is passed back through status.
        /// </summary>
        SvCommandResponseOidStructure SendResponseCommandOid(uint commandId, out int status)
        {
            SvCommandResponseOidStructure svCmdResStruct = FillResponseCommandOidStructure(commandId);
            var svCmdOutStruct = new SvCommandResponseOidStructure();
            status = CommandOidSender.SendOidWithResponse(OidSvResponse, svCmdResStruct, svCmdOutStruct);

            return svCmdOutStruct;
        }

        public int GetCommandResponse(uint commandId, ref T data)
        {
            // Uses RetryTimes, so a response still pending after 1000 polls ends the call.
            return GetCommandResponse(commandId, data, RetryTimes);
        }

        /// <summary>
        /// The break in the pending case leaves only the switch, so the loop sends again, up to
        /// retries times. Full deserializes the reply and returns 0, and free returns -1. If every
        /// attempt stays pending, the last send status is returned, or -1 when retries is zero or
        /// less.
        /// </summary>
        protected virtual int GetCommandResponse(uint commandId, T data, int retries)
        {
            int status = -1;
            for (int i = 0; i < retries; ++i)
            {
                SvCommandResponseOidStructure res = SendResponseCommandOid(commandId, out status);

                switch (res.Status)
                {
                    case RespStatus.RespStatusPending:
                        break;

                    case RespStatus.RespStatusFull:
                        GetRespondedBuffer(res, ref data);
                        return 0;

                    case RespStatus.RespStatusFree:
                        return -1;
                }
            }
            return status;
        }
    }
}

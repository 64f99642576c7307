/*
 * Sends a host command to the WiFi driver and waits for its reply over two OIDs. The typed payload
 * is serialized into a fixed-size frame and issued as a set OID. A query OID is then polled, up to
 * 1000 times, on a single reusable response buffer until the driver reports the reply full or
 * free, or a query fails. The reply bytes, minus a four-byte prefix, are deserialized into the
 * caller's object. The set and the polling run under a lock on the instance, so the shared buffer
 * serves one command at a time.
 */
namespace WiFi.Core.Imp.Service.HostCommand
{
    using Api.Serialization.Imp;
    using Api.Service.HostCommand;
    using Api.Service.HostCommand.Data;
    using Api.Service.Windows.Data;
    using Data;
    using System;
    using System.Linq;
    using Windows.Oids;

    public class HostCommandService : IHostCommandService
    {
        /// <summary>
        /// Upper bound on response polls; each pending status uses one try, and the loop waits
        /// nowhere between tries, so the limit counts queries, not time.
        /// </summary>
        private const int NumberOfRetry = 1000;
        private readonly IOidService m_OidService;
        /// <summary>
        /// Single response buffer reused by every call; it is cleared before each polling sequence
        /// and touched only inside the lock.
        /// </summary>
        private readonly HostCommandResponse m_HostCommandResponse;

        /// <summary>
        /// Builds a service over a new OidService; callers inside this assembly can supply another
        /// IOidService through the internal constructor.
        /// </summary>
        public static IHostCommandService CreateNew() => new HostCommandService(new OidService());

        internal HostCommandService(IOidService oidService)
        {
            this.m_OidService = oidService;
            this.m_HostCommandResponse = new HostCommandResponse();
        }

        /// <summary>
        /// Serialization happens before the lock. If the set OID or the reply polling fails, the
        /// result carries that header with no data. On success, responseTypeObj is filled in place
        /// from the reply bytes and that same object is returned. The header ids serve only to
        /// label polling error messages.
        /// </summary>
        public WiFiDriverRefTypeDataResponse<TResponseType> SendHostCommand<TResponseType, THostCommandType>(HostCommandData<THostCommandType> hostCommand, TResponseType responseTypeObj) where TResponseType : class where THostCommandType : class
        {
            var oidFrame = GetWiFiDriverOid(hostCommand);
            // Keeps the send and its reply polling together, because every reply lands in
            // m_HostCommandResponse; without the lock, two commands could read each other's
            // replies.
            lock (this)
            {
                var response = this.SendHostCommand(oidFrame);
                if (!response.OidResponseHeader.Result)
                {
                    return new WiFiDriverRefTypeDataResponse<TResponseType>
                    {
                        OidResponseHeader = response.OidResponseHeader,
                        OidResponseData = null
                    };
                }
                // Reached only after the driver accepted the command, so polling starts for this
                // command's reply.
                var res = this.SendResponseCommand(hostCommand.Header);
                if (!res.OidResponseHeader.Result)
                {
                    return new WiFiDriverRefTypeDataResponse<TResponseType>
                    {
                        OidResponseHeader = res.OidResponseHeader,
                    };
                }
                // The reply bytes already have the four-byte prefix removed, so deserialization
                // starts at the payload.
                var serializer = new PropertySerializer<TResponseType>();
                serializer.DeserializeObjectFromByteArray(responseTypeObj, res.OidResponseData.Data);
                return new WiFiDriverRefTypeDataResponse<TResponseType>
                {
                    OidResponseHeader = res.OidResponseHeader,
                    OidResponseData = responseTypeObj,
                };
            }
        }

        /// <summary>
        /// Polls the response OID until the status is full (success) or free (no reply), or a query
        /// fails; pending repeats. For example, pending, pending, full returns the payload after
        /// three queries, while 1000 pending results end in a timeout error.
        /// </summary>
        private WiFiDriverRefTypeDataResponse<HostCommandResponseInternal> SendResponseCommand(HostCommandHeader commandHeader)
        {
            // Zeroing the shared buffer keeps bytes from an earlier reply out of this one.
            Array.Clear(this.m_HostCommandResponse.Data, 0, this.m_HostCommandResponse.Data.Length);

            var hostCommandWiFiDriverOid = new WiFiDriverOid<HostCommandResponse>
            {
                OidId = HostCommandDataDefs.HostCommandResponseOid,
                OidData = this.m_HostCommandResponse
            };

            for (var i = 0; i < NumberOfRetry; i++)
            {
                // The shared buffer goes in as both the OID payload and the response object.
                var response = this.m_OidService.SendQueryOid<HostCommandResponse, HostCommandResponse>(hostCommandWiFiDriverOid, this.m_HostCommandResponse);
                if (!response.OidResponseHeader.Result)
                {
                    return new WiFiDriverRefTypeDataResponse<HostCommandResponseInternal>
                    {
                        OidResponseHeader = response.OidResponseHeader,
                    };
                }
                // Statuses other than the three listed fall through like pending and use up a try.
                switch (response.OidResponseData.Status)
                {
                    case ResponseStatus.RespStatusPending:
                        break;
                    case ResponseStatus.RespStatusFree:
                        // Free means no reply is waiting; this becomes a failure naming the ids in
                        // hex, e.g. CmdId 0x5 and GroupId 0xF.
                        return new WiFiDriverRefTypeDataResponse<HostCommandResponseInternal>
                        {
                            OidResponseHeader = new WiFiDriverResponseHeader
                            {
                                Result = false,
                                ErrorMessage =
                                    $"Did not receive response for {nameof(commandHeader.CmdId)} 0x{commandHeader.CmdId:X} and {nameof(commandHeader.GroupId)} 0x{commandHeader.GroupId:X}."
                            }
                        };
                    // Example: Length 8 yields bytes 4 through 11 of the buffer, because the first
                    // four are skipped as a prefix; Take stops at the buffer end if Length runs
                    // past it.
                    case ResponseStatus.RespStatusFull:
                        return new WiFiDriverRefTypeDataResponse<HostCommandResponseInternal>
                        {
                            OidResponseHeader = response.OidResponseHeader,
                            OidResponseData = new HostCommandResponseInternal
                            {
                                Length = response.OidResponseData.Length,
                                Status = response.OidResponseData.Status,
                                Data = response.OidResponseData.Data.Skip(4).Take((int)response.OidResponseData.Length).ToArray()
                            }
                        };
                }
            }

            // Reached only after all NumberOfRetry queries came back pending or with an unlisted
            // status.
            return new WiFiDriverRefTypeDataResponse<HostCommandResponseInternal>
            {
                OidResponseHeader = new WiFiDriverResponseHeader
                {
                    Result = false,
                    ErrorMessage = $"Response for {nameof(commandHeader.CmdId)} 0x{commandHeader.CmdId:X} and {nameof(commandHeader.GroupId)} 0x{commandHeader.GroupId:X} timed out."
                }
            };
        }

        /// <summary>
        /// Issues the serialized frame as a set OID; the caller checks only the header's Result.
        /// </summary>
        private WiFiDriverValueTypeDataResponse<bool> SendHostCommand(WiFiDriverOid<HostCommandDataInternal> wifiDriverOid)
        {
            return this.m_OidService.SendSetOid<bool, HostCommandDataInternal>(wifiDriverOid);
        }

        /// <summary>
        /// Serializes the payload, records its byte count in Length and copies it to the start of
        /// the fixed buffer; a payload longer than HostCommandMaxBufferSize makes BlockCopy throw
        /// ArgumentException.
        /// </summary>
        private static WiFiDriverOid<HostCommandDataInternal> GetWiFiDriverOid<THostCommandType>(HostCommandData<THostCommandType> hostCommand)
            where THostCommandType : class
        {
            var serializer = new PropertySerializer<THostCommandType>();
            var serializedData = serializer.SerializeObjectToByteArray(hostCommand.Data);
            var commandData = new HostCommandDataInternal
            {
                CmdId = hostCommand.Header.CmdId,
                GroupId = hostCommand.Header.GroupId,
                Length = (uint)serializedData.Length,
            };

            Buffer.BlockCopy(serializedData, 0, commandData.Data, 0, serializedData.Length);

            return new WiFiDriverOid<HostCommandDataInternal>
            {
                OidId = HostCommandDataDefs.HostCommandOid,
                OidData = commandData
            };
        }
    }
}

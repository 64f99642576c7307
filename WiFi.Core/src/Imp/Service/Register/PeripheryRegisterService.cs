/*
 * Reads and writes single 32-bit peripheral registers in one of two ways. Indirect mode sends a
 * query or set of one indirect-access OID that carries the address and a four-byte payload.
 * Command mode wraps a debug register read/write structure in a host command. Both ways first
 * reject addresses that are not dword aligned. Command mode picks the LMAC from the address bits,
 * then checks the transport result and after that the firmware status before it decodes a value or
 * reports success. CreateNew builds the host command service on the same OID service instance that
 * Dispose releases.
 */
using System;
using System.Collections.Generic;
using WiFi.Core.Api.Service.HostCommand;
using WiFi.Core.Api.Service.HostCommand.Data;
using WiFi.Core.Api.Service.Register;
using WiFi.Core.Api.Service.Windows.Data;
using WiFi.Core.Imp.Service.Data;
using WiFi.Core.Imp.Service.Data.Command;
using WiFi.Core.Imp.Service.HostCommand;
using WiFi.Core.Imp.Service.Register.Data;
using WiFi.Core.Imp.Service.Windows.Oids;
using Types.Extensions.Integer;

namespace WiFi.Core.Imp.Service.Register
{
    /// <summary>
    ///     Peripheral Registers service.
    /// </summary>
    /// <seealso cref="IPeripheryRegisterService" />
    public class PeripheryRegisterService : IPeripheryRegisterService
    {
        /// <summary>
        /// Size of the zeroed buffer allocated for each indirect OID; only the first DwordSize
        /// bytes carry the register value, because BufferLength is set to DwordSize.
        /// </summary>
        private const uint IndirectCommandMaxDataLength = 64000;
        private const uint OidNDis2IndirectAccess = 4282384386;  //0xFF400002
        /// <summary>
        /// Bits that select LMAC two in command mode, and the address must contain all of them:
        /// 0xB00010 masks to 0xB00000 and goes to LmacTwo, while 0x300010 masks to 0x300000 and
        /// goes to LmacOne.
        /// </summary>
        private const uint Lmac2AddressMask = 0xB00000;
        private readonly IOidService m_OidService;
        private readonly IHostCommandService m_HostCommandService;
        private const int DwordSize = 4;
        /// <summary>
        /// Messages for the nonzero firmware statuses the command paths recognise; any other status
        /// is reported as "Unknown failure", and its numeric value is still kept in ErrorCode.
        /// </summary>
        private static readonly Dictionary<RegisterAccessStatus, string> PeriphHostCommandErrorMessagesMap = new Dictionary<RegisterAccessStatus, string>
        {
            { RegisterAccessStatus.Failure, "Periph access failed" },
            { RegisterAccessStatus.AddressOutOfBoundsFailure, "Address is out of bounds" },
            { RegisterAccessStatus.LengthFailure, "Wrong data length" }
        };

        /// <summary>
        ///     Creates a new instance of <see cref="PeripheryRegisterService" />.
        /// </summary>
        /// <returns>A new instance of <see cref="IPeripheryRegisterService" />.</returns>
        public static IPeripheryRegisterService CreateNew()
        {
            // The host command service is built on this same OID service, so the indirect and
            // command paths share one OID service instance.
            var oidService = new OidService();
            var hostCommandService = new HostCommandService(oidService);
            return new PeripheryRegisterService(oidService, hostCommandService);
        }

        internal PeripheryRegisterService(IOidService oidService, IHostCommandService hostCommandService)
        {
            m_OidService = oidService;
            m_HostCommandService = hostCommandService;
        }

        /// <summary>
        ///     Reads a 32 bit data from peripheral register in indirect mode.
        /// </summary>
        /// <param name="registerAddress">The periph register address to be read.</param>
        /// <returns>
        ///     Returns the <see cref="WiFiDriverValueTypeDataResponse{R}" /> of type <see cref="uint" /> with register
        ///     value.
        /// </returns>
        public WiFiDriverValueTypeDataResponse<uint> ReadPeriphRegisterIndirect(uint registerAddress)
        {
            ValidateAddressDwordAlignedOrThrow(registerAddress);
            // The query returns the register value already decoded as a uint by the OID service;
            // unlike the command path, no firmware status is translated here.
            var queryIndirectOid = GetWiFiDriverOid(registerAddress);
            return SendReadIndirectOid(queryIndirectOid);
        }

        /// <summary>
        ///     Writes to a 32 bit data in a peripheral register in indirect mode.
        /// </summary>
        /// <param name="registerAddress">The periph register address to write to.</param>
        /// <param name="data">The data to be written.</param>
        /// <returns>
        ///     Returns the <see cref="WiFiDriverValueTypeDataResponse{R}" /> of <see cref="bool" /> with
        ///     write status.
        /// </returns>
        public WiFiDriverValueTypeDataResponse<bool> WriteToPeriphRegisterIndirect(uint registerAddress, uint data)
        {
            ValidateAddressDwordAlignedOrThrow(registerAddress);
            var writeIndirectOid = GetWiFiDriverOid(registerAddress);
            // Only the first four bytes of the buffer carry the value, in BitConverter's machine
            // byte order; BufferLength was already set to DwordSize by GetWiFiDriverOid.
            Buffer.BlockCopy(BitConverter.GetBytes(data), 0, writeIndirectOid.OidData.DataBytes, 0, DwordSize);

            var response = SendWriteIndirectOid(writeIndirectOid);
            // The uint payload of the set response is dropped; success is taken only from the
            // header result.
            return new WiFiDriverValueTypeDataResponse<bool>
            {
                OidResponseHeader = response.OidResponseHeader,
                OidResponseData = response.OidResponseHeader.Result
            };
        }

        /// <summary>
        ///     Reads 32 bit data from the peripheral register in command mode.
        /// </summary>
        /// <param name="registerAddress">The periph register address to be read.</param>
        /// <returns>
        ///     Returns the <see cref="WiFiDriverValueTypeDataResponse{R}" /> of type <see cref="uint" /> with register
        ///     value.
        /// </returns>
        public WiFiDriverValueTypeDataResponse<uint> ReadPeriphRegisterCommand(uint registerAddress)
        {
            ValidateAddressDwordAlignedOrThrow(registerAddress);
            // See Lmac2AddressMask for how the address bits choose between LmacOne and LmacTwo.
            var lmacId = (registerAddress & Lmac2AddressMask) == Lmac2AddressMask ? LmacId.LmacTwo : LmacId.LmacOne;
            // For a read, Data is only a zeroed four-byte placeholder; the register value comes
            // back in the response structure.
            var debugHwRegisterRdWrCmdStructure = new DebugHwRegisterRdWrCmdStructure
            {
                CmdOperation = (ushort)RegisterCommandsApiDefines.DebugRegisterAccessTypeRead,
                LmacId = lmacId,
                Address = registerAddress,
                BlockType = HwBlockTypes.Periph,
                Data = new byte[DwordSize]
            };
            var response = SendPeriphHostCommand(debugHwRegisterRdWrCmdStructure);

            var result = new WiFiDriverValueTypeDataResponse<uint>();
            // The firmware status is looked at only when the host command itself succeeded;
            // otherwise the transport header is returned with the default value of zero.
            if (!response.OidResponseHeader.Result)
            {
                result.OidResponseHeader = response.OidResponseHeader;
                return result;
            }

            // Status zero means the register access succeeded; any other status builds a failed
            // header, for example LengthFailure gives "Wrong data length" with ResultSize 0.
            if ((uint)response.OidResponseData.Status != 0)
            {
                result.OidResponseHeader = new WiFiDriverResponseHeader
                {
                    ErrorCode = (uint)response.OidResponseData.Status,
                    ErrorMessage = PeriphHostCommandErrorMessagesMap.ContainsKey(response.OidResponseData.Status)
                        ? PeriphHostCommandErrorMessagesMap[response.OidResponseData.Status]
                        : "Unknown failure",
                    Result = false,
                    ResultSize = 0
                };
                return result;
            }

            result.OidResponseHeader = response.OidResponseHeader;
            // Decodes the first four bytes returned by the firmware, in machine byte order, into
            // the register value.
            result.OidResponseData = BitConverter.ToUInt32(response.OidResponseData.Data, 0);

            return result;
        }

        /// <summary>
        ///     Writes data to peripheral register in command mode.
        /// </summary>
        /// <param name="registerAddress">Periph register address to write to.</param>
        /// <param name="data">The data to be written.</param>
        /// <returns>
        ///     Returns the <see cref="WiFiDriverValueTypeDataResponse{R}" /> of <see cref="bool" /> with write status.
        /// </returns>
        public WiFiDriverValueTypeDataResponse<bool> WriteToPeriphRegisterCommand(uint registerAddress, uint data)
        {
            ValidateAddressDwordAlignedOrThrow(registerAddress);
            var lmacId = (registerAddress & Lmac2AddressMask) == Lmac2AddressMask ? LmacId.LmacTwo : LmacId.LmacOne;
            // The value to write travels as its four BitConverter bytes inside the command
            // structure.
            var debugHwRegisterRdWrCmdStructure = new DebugHwRegisterRdWrCmdStructure
            {
                CmdOperation = (ushort)RegisterCommandsApiDefines.DebugRegisterAccessTypeWrite,
                LmacId = lmacId,
                Address = registerAddress,
                BlockType = HwBlockTypes.Periph,
                Data = BitConverter.GetBytes(data)
            };
            var response = SendPeriphHostCommand(debugHwRegisterRdWrCmdStructure);

            var result = new WiFiDriverValueTypeDataResponse<bool>();
            // Uses the same two-level check as the read path, transport result first and then
            // firmware status, but ends in a single return with OidResponseData false on either
            // failure.
            if (!response.OidResponseHeader.Result)
            {
                result.OidResponseHeader = response.OidResponseHeader;
                result.OidResponseData = false;
            }
            else if ((uint)response.OidResponseData.Status != 0)
            {
                result.OidResponseHeader = new WiFiDriverResponseHeader
                {
                    ErrorCode = (uint)response.OidResponseData.Status,
                    ErrorMessage = PeriphHostCommandErrorMessagesMap.ContainsKey(response.OidResponseData.Status)
                        ? PeriphHostCommandErrorMessagesMap[response.OidResponseData.Status]
                        : "Unknown failure",
                    Result = false,
                    ResultSize = 0
                };

                result.OidResponseData = false;
            }
            else
            {
                result.OidResponseHeader = response.OidResponseHeader;
                result.OidResponseData = true;
            }

            return result;
        }

        /// <summary>
        /// Asks the OID service to decode the query result straight into a uint.
        /// </summary>
        internal WiFiDriverValueTypeDataResponse<uint> SendReadIndirectOid(WiFiDriverOid<IndirectAccessStruct> indirectAccessOid)
        {
            return m_OidService.SendQueryOid<uint, IndirectAccessStruct>(indirectAccessOid);
        }

        internal WiFiDriverValueTypeDataResponse<uint> SendWriteIndirectOid(WiFiDriverOid<IndirectAccessStruct> indirectAccessOid)
        {
            return m_OidService.SendSetOid<uint, IndirectAccessStruct>(indirectAccessOid);
        }

        /// <summary>
        /// Rejects any address that AlignToHighDword would change; all four public entry points
        /// call this first, so a misaligned address throws before any OID or host command is sent.
        /// </summary>
        private static void ValidateAddressDwordAlignedOrThrow(uint registerAddress)
        {
            if (registerAddress.AlignToHighDword() != registerAddress)
            {
                throw new ArgumentOutOfRangeException($"{nameof(registerAddress)} is not dword aligned.");
            }
        }

        /// <summary>
        /// Builds the indirect-access OID for one register: a full-size zeroed buffer but a
        /// declared length of DwordSize, so exactly one dword is read or written.
        /// </summary>
        private WiFiDriverOid<IndirectAccessStruct> GetWiFiDriverOid(uint registerAddress)
        {
            return new WiFiDriverOid<IndirectAccessStruct>
            {
                OidId = OidNDis2IndirectAccess,
                OidData = new IndirectAccessStruct
                {
                    DataBytes = new byte[IndirectCommandMaxDataLength],
                    BufferLength = DwordSize,
                    Address = registerAddress
                }
            };
        }

        /// <summary>
        /// Wraps the request in a register read/write host command of the debug-and-test group, and
        /// passes a response object with a preallocated four-byte Data array to the host command
        /// service to fill.
        /// </summary>
        private WiFiDriverRefTypeDataResponse<DebugHwRegisterRdWrResponseStruct> SendPeriphHostCommand(DebugHwRegisterRdWrCmdStructure debugHwRegisterRdWr)
        {
            var response = new DebugHwRegisterRdWrResponseStruct
            {
                Data = new byte[DwordSize]
            };
            var command = new HostCommandData<DebugHwRegisterRdWrCmdStructure>
            {
                Header = new HostCommandHeader
                {
                    GroupId = (byte)DebugHostCommandData.CmdGroupDebugAndTest,
                    CmdId = (byte)DebugHostCommandData.GrpDebugAndTestRegRdWrCmdId
                },
                Data = debugHwRegisterRdWr
            };
            return m_HostCommandService.SendHostCommand(command, response);
        }

        /// <summary>
        ///     Disposes all resources used by the object.
        /// </summary>
        public void Dispose()
        {
            // The empty using block calls Dispose on the OID service, and skips the call if the
            // field is null.
            using (m_OidService)
            {
            }
        }
    }
}

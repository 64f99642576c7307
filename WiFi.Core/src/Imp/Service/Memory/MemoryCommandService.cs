/*
 * Reads and writes firmware memory of the LMAC1, LMAC2 and UMAC images by sending debug read/write
 * host commands through the host command service. Each public method picks an image id and a
 * command id, then calls ReadMemory or WriteMemory. Reads are widened to whole dwords around the
 * requested range, split into 80-byte chunks when larger, and trimmed back to the requested bytes.
 * Writes must already be dword aligned and are split the same way. A non-success memory status in
 * a reply becomes a failed response header, with text from the static message map.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Types.Extensions.Integer;
using WiFi.Core.Api.Service.HostCommand;
using WiFi.Core.Api.Service.HostCommand.Data;
using WiFi.Core.Api.Service.Memory;
using WiFi.Core.Api.Service.Windows.Data;
using WiFi.Core.Imp.Service.Data.Command;
using WiFi.Core.Imp.Service.HostCommand;
using WiFi.Core.Imp.Service.Memory.Data;

namespace WiFi.Core.Imp.Service.Memory
{
    public class MemoryCommandService:ICommandMemoryService
    {
        private readonly IHostCommandService m_CommandService;
        /// <summary>
        /// Messages for non-success memory statuses; a status missing from the map is reported as
        /// "Unknown failure".
        /// </summary>
        private static readonly Dictionary<MemoryAccessStatus, string> MemoryHostCommandErrorMessagesMap;

        static MemoryCommandService()
        {
            MemoryHostCommandErrorMessagesMap = new Dictionary<MemoryAccessStatus, string>
            {
                [MemoryAccessStatus.Failure] = "Memory access failed",
                [MemoryAccessStatus.HiddenMemoryFailure] = "Could not access hidden memory",
                [MemoryAccessStatus.MemoryLengthFailure] = "Wrong memory length",
                [MemoryAccessStatus.LockedMemoryFailure] = "Memory access is locked"
            };
        }
        
        public static ICommandMemoryService CreateNew()
        {
            // Builds the service on a new host command service.
            return new MemoryCommandService(HostCommandService.CreateNew());
        }
        internal MemoryCommandService(IHostCommandService commandService)
        {
            m_CommandService = commandService;
        }
        public WiFiDriverRefTypeDataResponse<IEnumerable<byte>> ReadMemoryLmac1(uint address, uint size)
        {
            // LMAC1 uses image id 0 with command id 0, LMAC2 uses image id 1 with command id 0,
            // and UMAC uses image id 0 with command id 1.
            return ReadMemory(0, 0, address, size);
        }

        public WiFiDriverRefTypeDataResponse<IEnumerable<byte>> ReadMemoryLmac2(uint address, uint size)
        {
            return ReadMemory(1, 0, address, size);
        }

        public WiFiDriverRefTypeDataResponse<IEnumerable<byte>> ReadMemoryUmac(uint address, uint size)
        {
            return ReadMemory(0, 1, address, size);
        }

        public WiFiDriverValueTypeDataResponse<bool> WriteToMemoryLmac1(uint address, IEnumerable<byte> data)
        {
            // Same image and command id mapping as the read methods: LMAC1 0/0, LMAC2 1/0, UMAC
            // 0/1.
            return WriteMemory(0, 0, address, data);
        }

        public WiFiDriverValueTypeDataResponse<bool> WriteToMemoryLmac2(uint address, IEnumerable<byte> data)
        {
            return WriteMemory(1, 0, address, data);
        }

        public WiFiDriverValueTypeDataResponse<bool> WriteToMemoryUmac(uint address, IEnumerable<byte> data)
        {
            return WriteMemory(0, 1, address, data);
        }

        internal WiFiDriverRefTypeDataResponse<IEnumerable<byte>> ReadMemory(ushort imageId,
            byte cmdId,
            uint address,
            uint size)
        {
            // The byte count is widened by the offset inside the first dword and rounded up to
            // whole dwords. For example, address 0x1002 with size 5 gives 5+2=7, rounded to 8
            // bytes read from 0x1000.
            var sizeInDwords = (size + address % 4).AlignToHighDword();
            var alignedAddress = address.AlignToLowDword();
            // Despite its name, sizeInDwords is a byte count, since ReadData allocates that many
            // bytes. Up to 80 bytes go in one command.
            var readResponse = sizeInDwords <= 80u
                ? ReadData(imageId, cmdId, alignedAddress, sizeInDwords)
                : ReadDataHigherThanMaxSize(imageId, cmdId, alignedAddress, sizeInDwords);
            // Only on success are the leading padding bytes skipped and the result cut to size
            // (skip 2, take 5 in the example above). The Skip/Take is deferred until the caller
            // enumerates it.
            if (readResponse.OidResponseHeader.Result)
            {
                readResponse.OidResponseData = readResponse.OidResponseData
                    ?.Skip((int) (address - alignedAddress))
                    .Take((int) size);
            }

            return readResponse;
        }

        internal WiFiDriverRefTypeDataResponse<IEnumerable<byte>> ReadData(ushort imageId,
            byte cmdId,
            uint address,
            uint size)
        {
            // Length is sent in dwords, while Data is a zeroed byte buffer of the full size. The
            // same array is handed to the response as its receive buffer.
            var cmdContent = new DebugRdWrCmdStructure
            {
                CmdOperation = (ushort)MemoryCommandsApiDefines.DebugMemAccessTypeRead,
                LmacId = imageId,
                Address = address,
                Length = size / (sizeof(uint)),
                Data = new byte[size]
            };
            var responseContent = new DebugRdWrResponseStruct
            {
                Data = cmdContent.Data
            };
            var hostCommand = new HostCommandData<DebugRdWrCmdStructure>()
            {
                Header = new HostCommandHeader
                {
                    CmdId = cmdId,
                    GroupId = (byte)DebugHostCommandData.CmdGroupDebugAndTest
                },
                Data = cmdContent
            };
            var hostCommandResponse = m_CommandService
                .SendHostCommand<DebugRdWrResponseStruct, DebugRdWrCmdStructure>(hostCommand, responseContent);
            var response = new WiFiDriverRefTypeDataResponse<IEnumerable<byte>>();
            // A failure of the host command itself passes its header through unchanged, with no
            // data.
            if (!hostCommandResponse.OidResponseHeader.Result)
            {
                response.OidResponseHeader = hostCommandResponse.OidResponseHeader;
                response.OidResponseData = null;
                return response;
            }

            // The command went through, but the firmware reports a memory status. Success returns
            // the data buffer; any other status builds a failed header with the status as
            // ErrorCode.
            if (hostCommandResponse.OidResponseData.Status == MemoryAccessStatus.Success)
            {
                response.OidResponseHeader = hostCommandResponse.OidResponseHeader;
                response.OidResponseData = hostCommandResponse.OidResponseData.Data;
            }
            else
            {
                response.OidResponseHeader = new WiFiDriverResponseHeader
                {
                    ErrorCode = (uint)hostCommandResponse.OidResponseData.Status,
                    ErrorMessage = MemoryHostCommandErrorMessagesMap.ContainsKey(hostCommandResponse.OidResponseData.Status) ?
                        MemoryHostCommandErrorMessagesMap[hostCommandResponse.OidResponseData.Status] : "Unknown failure",
                    Result = false,
                    ResultSize = 0
                };
                response.OidResponseData = null;
            }
            return response;
        }
        
        internal WiFiDriverRefTypeDataResponse<IEnumerable<byte>> ReadDataHigherThanMaxSize(ushort imageId,
            byte cmdId,
            uint address,
            uint size)
        {
            // Reads full 80-byte chunks, advancing the address by 80 each time, then one read for
            // the remainder. For example, 200 bytes give two 80-byte reads and one 40-byte read.
            // The first failing chunk's response is returned, and data read so far is dropped.
            var count = size / 80u;
            var dataRead = new List<byte>();
            for (uint i = 0; i < count; i++)
            {
                var readResponse = ReadData(imageId, cmdId, address, 80u);
                if (!readResponse.OidResponseHeader.Result)
                {
                    return readResponse;
                }
                dataRead.AddRange(readResponse.OidResponseData);
                address += 80u;
            }
            
            var sizeToRead = size - (count * 80u);
            if (sizeToRead > 0)
            {
                var finalReadResponse = ReadData(imageId, cmdId, address, sizeToRead);
                if (!finalReadResponse.OidResponseHeader.Result)
                {
                    return finalReadResponse;
                }
                dataRead.AddRange(finalReadResponse.OidResponseData);
            }

            // The success header is built here. The address in the message is the one reached
            // after the full-chunk loop, e.g. 0x10A0 for 200 bytes from 0x1000.
            return new WiFiDriverRefTypeDataResponse<IEnumerable<byte>>
            {
                OidResponseHeader = new WiFiDriverResponseHeader
                {
                    ErrorCode = 0,
                    Result = true,
                    ErrorMessage = string.Format("Successfully read {0} bytes from {1} 0x{2:X8}", size, "address", address),
                    ResultSize = (uint)dataRead.Count
                },
                OidResponseData = dataRead
            };
        }

        internal WiFiDriverValueTypeDataResponse<bool> WriteMemory(ushort imageId,
            byte cmdId,
            uint address,
            IEnumerable<byte> data)
        {
            var sizeInBytes = data.Count();
            // The byte count and the address must both be multiples of four; otherwise
            // ArgumentOutOfRangeException is thrown before anything is sent.
            if (sizeInBytes.AlignToHighDword() != sizeInBytes)
            {
                throw new ArgumentOutOfRangeException("data size is not dword aligned.");
            }

            if (address.AlignToHighDword() != address)
            {
                throw new ArgumentOutOfRangeException("address is not dword aligned.");
            }

            // Up to 80 bytes go in one command; larger buffers are split into chunks.
            var writeResponse = sizeInBytes <= 80u
                ? WriteData(imageId, cmdId, address, data)
                : WriteDataHigherThanMaxSize(imageId, cmdId, address, data);

            // The bool result mirrors the header's Result flag.
            return new WiFiDriverValueTypeDataResponse<bool>
            {
                OidResponseHeader = writeResponse.OidResponseHeader,
                OidResponseData = writeResponse.OidResponseHeader.Result
            };
        }

        internal WiFiDriverValueTypeDataResponse<bool> WriteData(ushort imageId,
            byte cmdId,
            uint address,
            IEnumerable<byte> data)
        {
            var cmdContent = new DebugRdWrCmdStructure
            {
                CmdOperation = (ushort)MemoryCommandsApiDefines.DebugMemAccessTypeWrite,
                LmacId = imageId,
                Address = address,
                Data = data.ToArray()
            };
            // Length is the dword count, e.g. 12 bytes give 3.
            cmdContent.Length = (uint) cmdContent.Data.Length / (sizeof(uint));
            // The response reuses the outgoing buffer as its Data.
            var responseContent = new DebugRdWrResponseStruct
            {
                Data = cmdContent.Data
            };
            var hostCommand = new HostCommandData<DebugRdWrCmdStructure>()
            {
                Header = new HostCommandHeader
                {
                    CmdId = cmdId,
                    GroupId = (byte)DebugHostCommandData.CmdGroupDebugAndTest
                },
                Data = cmdContent
            };
            var hostCommandResponse = m_CommandService
                .SendHostCommand<DebugRdWrResponseStruct, DebugRdWrCmdStructure>(hostCommand, responseContent);
            var response = new WiFiDriverValueTypeDataResponse<bool>();
            if (!hostCommandResponse.OidResponseHeader.Result)
            {
                response.OidResponseHeader = hostCommandResponse.OidResponseHeader;
                response.OidResponseData = false;
                return response;
            }

            // Same status handling as ReadData: success yields true, and any other status yields a
            // failed header built from the message map.
            if (hostCommandResponse.OidResponseData.Status == MemoryAccessStatus.Success)
            {
                response.OidResponseHeader = hostCommandResponse.OidResponseHeader;
                response.OidResponseData = true;
            }
            else
            {
                response.OidResponseHeader = new WiFiDriverResponseHeader
                {
                    ErrorCode = (uint)(hostCommandResponse.OidResponseData.Status),
                    ErrorMessage = MemoryHostCommandErrorMessagesMap.ContainsKey(hostCommandResponse.OidResponseData.Status) ?
                        MemoryHostCommandErrorMessagesMap[hostCommandResponse.OidResponseData.Status] : "Unknown failure",
                    Result = false,
                    ResultSize = 0
                };
                response.OidResponseData = false;
            }
            return response;
        }

        internal WiFiDriverValueTypeDataResponse<bool> WriteDataHigherThanMaxSize(ushort imageId,
            byte cmdId,
            uint address,
            IEnumerable<byte> data)
        {
            // Each 80-byte slice goes back through WriteMemory, which checks alignment again and
            // sends it with WriteData. The address stays aligned after each +80 step, and the
            // remainder is a multiple of four because the full size passed the check.
            var arrays = data.ToArray();
            var count = arrays.Length / 80u;
            for (uint i = 0; i < count; i++)
            {
                var dataToWrite = data.Skip((int)i*80).Take(80);
                var writeResponse = WriteMemory(imageId, cmdId, address, dataToWrite);
                if (!writeResponse.OidResponseHeader.Result)
                {
                    // Stops at the first failed chunk; chunks written before it are not undone.
                    return writeResponse;
                }
                address += 80u;
            }
            
            var sizeToWrite = (int)(arrays.Length - (count * 80u));
            if (sizeToWrite > 0)
            {
                var dataToWrite = data.Skip((int)(count*80u)).Take(sizeToWrite);
                var finalWriteResponse = WriteMemory(imageId, cmdId, address, dataToWrite);
                if (!finalWriteResponse.OidResponseHeader.Result)
                {
                    return finalWriteResponse;
                }
            }

            // ResultSize is the total byte count. The address in the message is the one reached
            // after the full-chunk loop.
            return new WiFiDriverValueTypeDataResponse<bool>
            {
                OidResponseHeader = new WiFiDriverResponseHeader
                {
                    ErrorCode = 0,
                    Result = true,
                    ErrorMessage = string.Format("Successfully wrote data to 0x{0:X8}", address),
                    ResultSize = (uint)arrays.Length
                },
                OidResponseData = true
            };
        }
    }
}

using System;
using System.Collections.Generic;
using System.Linq;
using WiFi.Core.Api.Service.Memory;
using WiFi.Core.Api.Service.Windows.Data;
using WiFi.Core.Imp.Service.Data;
using WiFi.Core.Imp.Service.Windows.Oids;
using Types.Extensions.Integer;

namespace WiFi.Core.Imp.Service.Memory
{
    public class IndirectMemoryService : IIndirectMemoryService
    {
        /// <summary>
        /// Requests at or above this many bytes are split into chunks of this size, each sent as
        /// its own indirect OID.
        /// </summary>
        private const uint IndirectCommandMaxSingleChunkDataLength = 64000; // max 64 KB memory chunk to fetch at once
        private const uint OidNDis2IndirectAccess = 4282384386;  //0xFF400002
        private readonly IOidService m_OidService;

        /// <summary>
        ///     Creates a new instance of memory service.
        /// </summary>
        /// <returns>A new instance of <see cref="IIndirectMemoryService" />.</returns>
        public static IIndirectMemoryService CreateNew()
        {
            return new IndirectMemoryService(new OidService());
        }

        internal IndirectMemoryService(IOidService oidService)
        {
            m_OidService = oidService;
        }

        /// <summary>
        ///     Reads a chunk of memory from a give memory address.
        /// </summary>
        /// <param name="address">Memory address.</param>
        /// <param name="size">Size, in Bytes.</param>
        /// <returns>
        ///     Returns the <see cref="WiFiDriverRefTypeDataResponse{R}" /> of <see cref="IEnumerable{T}" /> with fetched memory
        ///     contents.
        /// </returns>
        /// <remarks>
        ///     Address will be aligned to lower DWORD automatically.
        ///     Size will be aligned to higher DWORD automatically.
        /// </remarks>
        public WiFiDriverRefTypeDataResponse<IEnumerable<byte>> ReadMemory(uint address, uint size)
        {
            // Example: address 0x1002 and size 6 read 8 bytes from 0x1000, then skip 2 and take 6
            // so the caller gets exactly the requested range; the skipped bytes count in the read size.
            var alignedOnLowDwordSize = (size + address % 4).AlignToHighDword();
            var alignedOnLowDwordAddress = address.AlignToLowDword();
            // The branch tests the unaligned size, while both paths receive the aligned size.
            var response = size < IndirectCommandMaxSingleChunkDataLength
                ? ReadMemoryBufferLessOrEqualsMaxSize(alignedOnLowDwordAddress, alignedOnLowDwordSize)
                : ReadMemoryBufferHigherThanMaxSize(alignedOnLowDwordAddress, alignedOnLowDwordSize);

            if (response.OidResponseHeader.Result)
            {
                // Trimming applies only on success; a failed response is returned with whatever
                // data the driver gave.
                response.OidResponseData = response.OidResponseData?.Skip((int)(address - alignedOnLowDwordAddress))
                    .Take((int)size);
            }
            return response;
        }

        /// <summary>
        ///     Writes memory to the given address.
        /// </summary>
        /// <param name="address">Memory start address.</param>
        /// <param name="data">Memory chunk to be written.</param>
        /// <returns>Returns the <see cref="WiFiDriverValueTypeDataResponse{R}" /> of <see cref="bool" /> with write status.</returns>
        public WiFiDriverValueTypeDataResponse<bool> WriteToMemory(uint address, IEnumerable<byte> data)
        {
            var dataBytes = data.ToArray();

            // Unlike reads, writes are not padded: both the length and the address must already be
            // dword multiples, or the call throws before sending anything.
            if (dataBytes.Length.AlignToHighDword() != dataBytes.Length)
            {
                throw new ArgumentOutOfRangeException($"{nameof(data)} size is not dword aligned.");
            }

            if (address.AlignToHighDword() != address)
            {
                throw new ArgumentOutOfRangeException($"{nameof(address)} is not dword aligned.");
            }

            // A buffer of exactly 64000 bytes takes the chunked path, which writes it as one full
            // chunk.
            return (dataBytes.Length >= IndirectCommandMaxSingleChunkDataLength)
                ? WriteMemoryBufferHigherThanMaxSize(address, dataBytes)
                : WriteMemoryBufferLessOrEqualsMaxSize(address, dataBytes);
        }

        private WiFiDriverRefTypeDataResponse<IEnumerable<byte>> ReadMemoryBufferHigherThanMaxSize(uint address,
            uint size)
        {
            //  devide the required memory size to chunks with length of IndirectCommandMaxDataLength
            var amountOfFullChunksToRead = (size / IndirectCommandMaxSingleChunkDataLength);
            // Example: 150000 bytes make two full chunks of 64000 and a last chunk of 22000.
            var lastChunkSizeToRead = size - (amountOfFullChunksToRead * IndirectCommandMaxSingleChunkDataLength);
            var memoryContent = new List<byte>();

            //  read from memory adresss till adding IndirectCommandMaxDataLength to address
            //  the amountOfFullChunksToRead times 
            for (uint i = 0; i < amountOfFullChunksToRead; i++)
            {
                var readResponse = ReadMemoryBufferLessOrEqualsMaxSize(address, IndirectCommandMaxSingleChunkDataLength);
                if (!readResponse.OidResponseHeader.Result)
                {
                    // The first failing chunk ends the read; bytes gathered from earlier chunks
                    // are discarded.
                    return readResponse;
                }

                memoryContent.AddRange(readResponse.OidResponseData);
                // Chunks are contiguous, so each one starts where the previous one ended.
                address += IndirectCommandMaxSingleChunkDataLength;
            }

            //  read the last chunk of memory
            if (lastChunkSizeToRead > 0)
            {
                var readResponse = ReadMemoryBufferLessOrEqualsMaxSize(address, lastChunkSizeToRead);
                if (!readResponse.OidResponseHeader.Result)
                {
                    return readResponse;
                }

                memoryContent.AddRange(readResponse.OidResponseData);
            }
            // The address in the message is the one after the last full chunk, not the start
            // address.
            return new WiFiDriverRefTypeDataResponse<IEnumerable<byte>>
            {
                OidResponseHeader = new WiFiDriverResponseHeader
                {
                    ErrorCode = 0,
                    Result = true,
                    ErrorMessage = $"Successfully read {size} bytes from 0x{address:X8}",
                    ResultSize = (uint)memoryContent.Count
                },
                OidResponseData = memoryContent
            };
        }

        private WiFiDriverRefTypeDataResponse<IEnumerable<byte>> ReadMemoryBufferLessOrEqualsMaxSize(uint address,
            uint size)
        {
            var mibQueryOid = new WiFiDriverOid<IndirectAccessStruct>
            {
                OidId = OidNDis2IndirectAccess,
                OidData = new IndirectAccessStruct
                {
                    DataBytes = new byte[IndirectCommandMaxSingleChunkDataLength],
                    BufferLength = size,
                    Address = address
                }
            };
            return SendReadIndirectOid(mibQueryOid);
        }

        private WiFiDriverValueTypeDataResponse<bool> WriteMemoryBufferLessOrEqualsMaxSize(uint address,
            byte[] data)
        {
            var mibQueryOid = new WiFiDriverOid<IndirectAccessStruct>
            {
                OidId = OidNDis2IndirectAccess,
                OidData = new IndirectAccessStruct
                {
                    DataBytes = new byte[IndirectCommandMaxSingleChunkDataLength],
                    BufferLength = (uint)data.Length,
                    Address = address
                }
            };
            // Only the first data.Length bytes are meaningful; the rest of the buffer stays zero.
            Buffer.BlockCopy(data, 0, mibQueryOid.OidData.DataBytes, 0, data.Length);

            var response = SendWriteIndirectOid(mibQueryOid);
            return new WiFiDriverValueTypeDataResponse<bool>
            {
                OidResponseHeader = response.OidResponseHeader,
                OidResponseData = response.OidResponseHeader.Result
            };
        }

        private WiFiDriverValueTypeDataResponse<bool> WriteMemoryBufferHigherThanMaxSize(uint address,
            byte[] data)
        {
            // Integer division; the remainder is written as a final shorter chunk below.
            var fullChunksCount = (data.Length / (int)IndirectCommandMaxSingleChunkDataLength);
            // write batches of memory of length IndirectCommandMaxDataLength 
            for (var i = 0; i < fullChunksCount; i++)
            {
                var dataToUpload = data.Skip((int)IndirectCommandMaxSingleChunkDataLength * i)
                    .Take((int)IndirectCommandMaxSingleChunkDataLength)
                    .ToArray();
                var response = WriteMemoryBufferLessOrEqualsMaxSize(address, dataToUpload);
                // Stops at the first failed chunk, so earlier chunks remain written on the device.
                if (!response.OidResponseData)
                {
                    return response;
                }
                address += IndirectCommandMaxSingleChunkDataLength;
            }

            // write the remains batch of data
            if (data.Length - (fullChunksCount * (int)IndirectCommandMaxSingleChunkDataLength) > 0)
            {
                var dataToUpload = data.Skip((int)IndirectCommandMaxSingleChunkDataLength * fullChunksCount).ToArray();
                var response = WriteMemoryBufferLessOrEqualsMaxSize(address, dataToUpload);
                if (!response.OidResponseData)
                {
                    return response;
                }
            }
            // The success header reports the address after the last full chunk and has no
            // ResultSize set.
            return new WiFiDriverValueTypeDataResponse<bool>
            {
                OidResponseData = true,
                OidResponseHeader = new WiFiDriverResponseHeader
                {
                    ErrorCode = 0,
                    ErrorMessage = $"Successfully wrote {data.Length} bytes to address 0x{address:X8}",
                    Result = true
                }
            };
        }

        internal WiFiDriverRefTypeDataResponse<IEnumerable<byte>> SendReadIndirectOid(
            WiFiDriverOid<IndirectAccessStruct> indirectAccessOid)
        {
            // The query result is read back into the same DataBytes buffer that was sent.
            return
                m_OidService.SendQueryOid<IEnumerable<byte>, IndirectAccessStruct>(indirectAccessOid,
                    indirectAccessOid.OidData.DataBytes);
        }

        internal WiFiDriverValueTypeDataResponse<uint> SendWriteIndirectOid(
            WiFiDriverOid<IndirectAccessStruct> indirectAccessOid)
        {
            return m_OidService.SendSetOid<uint, IndirectAccessStruct>(indirectAccessOid);
        }

        /// <summary>
        ///     Disposes all resources used by the object.
        /// </summary>
        public void Dispose()
        {
            using (m_OidService)
            {
            }
        }
    }
}

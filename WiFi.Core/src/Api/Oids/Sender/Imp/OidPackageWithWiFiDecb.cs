/*
 * Wraps a payload in a DECB OID packet header before sending and strips that header from the bytes
 * that come back. Packing sets the packet's Length from the payload size, serializes the header,
 * then writes the header bytes at the front and the payload from HeaderSize onward. Unpacking
 * checks that the reply covers the header and copies what follows it through RemoveHeader.
 * Failures inside each step are rethrown as ApplicationException carrying the method name and the
 * inner message.
 */
using System;

using WiFi.Core.Api.Oids.Data;
using WiFi.Core.Api.Oids.Data.Imp;

namespace WiFi.Core.Api.Oids.Sender.Imp
{
    public class OidPackageWithWiFiDecb :
        IDataPackage<byte[], byte[], byte[], WifiDecbOidPacketOperations>
    {
        #region CTORS 

        public OidPackageWithWiFiDecb(WifiDecbOidPacketOperations wifiDecbOidPacketOperations)
        {
            DecbOidPacketOperations = wifiDecbOidPacketOperations;
        }


        #endregion

        /// <inheritdoc />
        public WifiDecbOidPacketOperations DecbOidPacketOperations { get; set; }

        /// <inheritdoc />
        public void PackData(
            byte[] dataToPack,
            WifiDecbOidPacketOperations packageData,
            out byte[] packedData)
        {
            if (dataToPack == null)
            {
                throw new ArgumentNullException(nameof(dataToPack));
            }

            if (packageData == null)
            {
                throw new ArgumentNullException(nameof(packageData));
            }

            try
            {
                // Length must be set before Serialize so that the serialized header carries the
                // total packet size, which also sizes packedData below; the caller's packageData
                // object is changed by this call.
                packageData.OidDecbPacket.Length = (uint)packageData.OidDecbPacket.Size(dataToPack.Length);
                packageData.Serialize(out byte[] lhOidPacketStream);
                packedData = new byte[(int)packageData.OidDecbPacket.Length];
                // The header bytes fill the front of the buffer and the payload then starts at
                // HeaderSize, so the serialized header is expected to span exactly that many
                // bytes.
                Buffer.BlockCopy(lhOidPacketStream, 0, packedData, 0, lhOidPacketStream.Length);
                Buffer.BlockCopy(
                    dataToPack,
                    0,
                    packedData,
                    WifiDecbOidPacket.HeaderSize,
                    dataToPack.Length);
            }
            catch (Exception ex)
            {
                // Only the inner message text is kept in the new exception, not the inner
                // exception itself.
                throw new ApplicationException("OidPackageWithWifiDecbLh::PackData causes exception " + ex.Message);
            }
        }

        /// <inheritdoc />
        public void PackRawData(
            byte[] rawdataToPack,
            WifiDecbOidPacketOperations packageStructure,
            out byte[] packedRawData)
        {
            if (rawdataToPack == null)
            {
                throw new ArgumentNullException(nameof(rawdataToPack));
            }

            if (packageStructure == null)
            {
                throw new ArgumentNullException(nameof(packageStructure));
            }

            try
            {
                // An ApplicationException from PackData is wrapped again here, so its message ends
                // up carrying both method prefixes.
                PackData(rawdataToPack, packageStructure, out packedRawData);
            }
            catch (Exception ex)
            {
                throw new ApplicationException("OidPackageWithWifiDecbLh::PackRawData causes exception " + ex.Message);
            }
        }

        /// <inheritdoc />
        public void UnPackData(
            byte[] packedData,
            WifiDecbOidPacketOperations packageData,
            out byte[] unPackedData)
        {
            if (packageData == null)
            {
                throw new ArgumentNullException(nameof(packageData));
            }

            // A null packedData is not checked here; it fails inside UnPackRawData and surfaces
            // there as an ApplicationException.
            UnPackRawData(packedData, packageData, out unPackedData);
        }

        /// <inheritdoc />
        public void UnPackRawData(
            byte[] packedData,
            WifiDecbOidPacketOperations packageStructure,
            out byte[] unPackedRawData)
        {
            if (packageStructure == null)
            {
                throw new ArgumentNullException(nameof(packageStructure));
            }

            try
            {
                unPackedRawData = null;

                // A reply shorter than the header is an error here, while RemoveHeader alone would
                // return null for it.
                if (packedData.Length - WifiDecbOidPacket.HeaderSize < 0)
                {
                    throw new ApplicationException(
                        $"Unpacked Data Length {packedData.Length} - header size {WifiDecbOidPacket.HeaderSize} < 0");
                }

                // A reply exactly as long as the header passes the check above, and
                // unPackedRawData then comes back null.
                RemoveHeader(packedData, WifiDecbOidPacket.HeaderSize, out unPackedRawData);
            }
            catch (Exception ex)
            {
                throw new ApplicationException("OidPackageWithWifiDecb::UnPackData causes exception " + ex.Message);
            }
        }

        /// <inheritdoc />
        public void RemoveHeader(byte[] packedData, int headerSize, out byte[] unPackedData)
        {
            if (packedData == null)
            {
                throw new ArgumentNullException(nameof(packedData));
            }

            try
            {
                unPackedData = null;
                // For example, 10 bytes with headerSize 4 give index 6, and bytes 4 through 9 are
                // copied.
                var index = packedData.Length - headerSize;

                // Null, not an empty array, is returned when nothing follows the header.
                if (index <= 0)
                {
                    return;
                }

                unPackedData = new byte[index];

                // A negative headerSize starts the copy at offset 0 rather than at a negative
                // index.
                var headerIndex = headerSize > 0 ? headerSize : 0;
                Buffer.BlockCopy(packedData, headerIndex, unPackedData, 0, index);
            }
            catch (Exception ex)
            {
                throw new ApplicationException("OidPackageWithWifiDecb::RemoveHeader causes exception " + ex.Message);
            }
        }
    }
}

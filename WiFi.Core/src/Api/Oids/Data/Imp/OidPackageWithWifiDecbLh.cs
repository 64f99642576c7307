namespace WiFi.Core.Api.Oids.Data.Imp
{
    using System;

    /// <summary>
    /// Adds the outer WifiDecbLhOidPacket header (OID number and command) in front of an inner
    /// packet and strips it from replies.
    /// </summary>
    public class OidPackageWithWifiDecbLh :
        IDataPackage<byte[], byte[], byte[], WifiDecbLhOidPacketOperations>
    {
        public OidPackageWithWifiDecbLh(WifiDecbLhOidPacketOperations wifiDecbLhOidOperations)
        {
            WifiDecbLhOidOperations = wifiDecbLhOidOperations;
        }

        public WifiDecbLhOidPacketOperations WifiDecbLhOidOperations { get; set; }

        /// <inheritdoc />
        public void PackData(byte[] dataToPack, WifiDecbLhOidPacketOperations packageData, out byte[] packedData)
        {
            if (dataToPack == null)
            {
                throw new ArgumentNullException(nameof(dataToPack));
            }

            if (packageData == null)
            {
                throw new ArgumentNullException(nameof(packageData));
            }

            // The header goes first, so the driver reads the OID number and command before the
            // payload. An 8-byte header plus 20 data bytes gives 28 bytes.
            packageData.Serialize(out var header);
            packedData = new byte[header.Length + dataToPack.Length];
            Buffer.BlockCopy(header, 0, packedData, 0, header.Length);
            Buffer.BlockCopy(dataToPack, 0, packedData, header.Length, dataToPack.Length);
        }

        /// <inheritdoc />
        public void PackRawData(byte[] rawdataToPack, WifiDecbLhOidPacketOperations packageStructure, out byte[] packedRawData)
        {
            // With byte[] data, raw and typed packing are the same operation.
            PackData(rawdataToPack, packageStructure, out packedRawData);
        }

        /// <inheritdoc />
        public void UnPackData(byte[] packedData, WifiDecbLhOidPacketOperations packageData, out byte[] unPackedData)
        {
            // Delegating keeps one length check, so a null reply throws ArgumentNullException on
            // both paths.
            UnPackRawData(packedData, packageData, out unPackedData);
        }

        /// <summary>
        /// A reply shorter than the header throws; one of exactly the header size yields null.
        /// </summary>
        public void UnPackRawData(byte[] packedData, WifiDecbLhOidPacketOperations packageStructure, out byte[] unPackedData)
        {
            if (packedData == null)
            {
                throw new ArgumentNullException(nameof(packedData));
            }

            if (packedData.Length < WifiDecbLhOidPacket.HeaderSize)
            {
                throw new ApplicationException(
                    $"OidPackageWithWifiDecbLh::UnPackData Data Length {packedData.Length} < header size {WifiDecbLhOidPacket.HeaderSize}");
            }

            // Example: a 12-byte reply yields the 4 bytes after the header.
            RemoveHeader(packedData, WifiDecbLhOidPacket.HeaderSize, out unPackedData);
        }

        /// <inheritdoc />
        public void RemoveHeader(byte[] packedData, int headerSize, out byte[] unPackedData)
        {
            // The result is null rather than an empty array when nothing follows the header, so
            // callers must check for null.
            unPackedData = null;
            var length = packedData.Length - headerSize;
            if (length <= 0)
            {
                return;
            }

            // Example: 20 packed bytes with headerSize 8 give 12 bytes copied from offset 8.
            unPackedData = new byte[length];
            Buffer.BlockCopy(packedData, Math.Max(headerSize, 0), unPackedData, 0, length);
        }
    }
}

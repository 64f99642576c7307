namespace WiFi.Core.Api.Oids.Data.Imp
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using WiFi.Core.Api.Oids.Sender.Imp;

    /// <summary>
    /// Builds an OID buffer as outer header (OID number, command), inner header (length, command,
    /// flags, return code) and payload, and takes both headers off a reply.
    /// </summary>
    public class WifiOidPackage : IOidPackage
    {
        private readonly OidPackageWithWiFiDecb m_DecbPackage;
        private readonly OidPackageWithWifiDecbLh m_DecbLhPackage;

        public WifiOidPackage(OidPackageWithWiFiDecb decbPackage, OidPackageWithWifiDecbLh decbLhPackage)
        {
            m_DecbPackage = decbPackage;
            m_DecbLhPackage = decbLhPackage;
        }

        /// <summary>
        /// Wraps the payload in each given package in list order, then in the two headers of this
        /// package; oidType becomes the outer command.
        /// </summary>
        public void PackOid(uint oidNumber, List<object> packages, int oidType, byte[] inputRawData, out byte[] packedOidData)
        {
            var data = inputRawData ?? new byte[0];
            foreach (var package in packages ?? new List<object>())
            {
                data = Pack(package, data);
            }

            m_DecbLhPackage.WifiDecbLhOidOperations.OidDecbLhOidPacket.Command = (ushort)oidType;
            PackOid(oidNumber, data, out packedOidData);
        }

        public void PackOid(uint oidNumber, byte[] inputRawData, out byte[] packedOidData)
        {
            m_DecbLhPackage.WifiDecbLhOidOperations.OidDecbLhOidPacket.OidId = oidNumber;
            m_DecbPackage.PackData(inputRawData ?? new byte[0], m_DecbPackage.DecbOidPacketOperations, out var innerPacket);
            m_DecbLhPackage.PackData(innerPacket, m_DecbLhPackage.WifiDecbLhOidOperations, out packedOidData);
        }

        /// <summary>
        /// Takes off the two headers of this package, then the given packages in reverse order.
        /// </summary>
        public void UnPackOid(uint oidNumber, List<object> packages, byte[] packedData, out byte[] unpackOidData)
        {
            UnPackOid(oidNumber, packedData, out unpackOidData);
            foreach (var package in (packages ?? new List<object>()).AsEnumerable().Reverse())
            {
                if (unpackOidData == null)
                {
                    return;
                }

                unpackOidData = UnPack(package, unpackOidData);
            }
        }

        /// <summary>
        /// A reply that holds only the headers yields null.
        /// </summary>
        public void UnPackOid(uint oidNumber, byte[] packedData, out byte[] unpackOidData)
        {
            m_DecbLhPackage.UnPackData(packedData, m_DecbLhPackage.WifiDecbLhOidOperations, out var innerPacket);
            unpackOidData = null;
            if (innerPacket != null)
            {
                m_DecbPackage.UnPackData(innerPacket, m_DecbPackage.DecbOidPacketOperations, out unpackOidData);
            }
        }

        private static byte[] Pack(object package, byte[] data)
        {
            byte[] packed;
            switch (package)
            {
                case OidPackageWithWiFiDecb decb:
                    decb.PackData(data, decb.DecbOidPacketOperations, out packed);
                    return packed;
                case OidPackageWithWifiDecbLh decbLh:
                    decbLh.PackData(data, decbLh.WifiDecbLhOidOperations, out packed);
                    return packed;
                default:
                    throw new ArgumentException($"Unknown OID package {package?.GetType().Name}");
            }
        }

        private static byte[] UnPack(object package, byte[] data)
        {
            byte[] unpacked;
            switch (package)
            {
                case OidPackageWithWiFiDecb decb:
                    decb.UnPackData(data, decb.DecbOidPacketOperations, out unpacked);
                    return unpacked;
                case OidPackageWithWifiDecbLh decbLh:
                    decbLh.UnPackData(data, decbLh.WifiDecbLhOidOperations, out unpacked);
                    return unpacked;
                default:
                    throw new ArgumentException($"Unknown OID package {package?.GetType().Name}");
            }
        }
    }
}

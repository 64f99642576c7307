/*
 * Decides whether a driver OID is wrapped by splitting its id into a high group byte and a second
 * type byte, then comparing them against fixed type and group values.
 */
namespace WiFi.Core.Api.Service.Windows.Data.Extensions
{
    internal static class WifiDriverOidExtension
    {
        private static readonly uint OidGroupMask = 0xFF000000;
        private static readonly uint OidTypeMask = 0x00FF0000;
        private static readonly uint OidTypeWfdDevice = 0x0000000;
        private static readonly uint OidTypeWfdRole = 0x0000000;
        /// <summary>
        /// This value is the type byte 0x10 placed inside OidTypeMask.
        /// </summary>
        private static readonly uint OidTypePan = 0x00100000;
        private static readonly uint OidIWlanMask = 0xFF000000;
        private static readonly uint OidTypeAppOp = 0x00100000;
        private static readonly uint OidTypeQos = 0x00A00000;

        internal static bool IsWrappedOid<TOidType>(this WiFiDriverOid<TOidType> driverOid) where TOidType : class
        {
            var oidType = driverOid.OidId & OidTypeMask;
            var idGroup = driverOid.OidId & OidGroupMask;

            // Example: 0xFFA00001 has group 0xFF000000 and type 0x00A00000, so it matches through
            // the group clause, while 0x01A00001 fails; any id whose second byte is zero matches.
            return oidType == OidTypeWfdDevice
                   || oidType == OidTypeWfdRole
                   || oidType == OidTypePan
                   || (idGroup == OidIWlanMask && (oidType == OidTypeAppOp || oidType == OidTypeQos));
        }
    }
}

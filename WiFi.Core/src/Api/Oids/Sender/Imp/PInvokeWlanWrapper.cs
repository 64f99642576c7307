using System;
using System.Text;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Diagnostics;

namespace WiFi.Core.Api.Oids.Sender.Imp {
    #region  P/INVOKE WRAPPER FOR NATIVE WIFI API

    /// <summary>
    /// Wrapper for PInvoking Native Wifi API: http://msdn2.microsoft.com/en-us/library/ms706155.aspx
    /// </summary>
    public static class PInvokeWlanWrapper {
        /// <summary>
        /// Pass one of these as clientVersion to WlanOpenHandle.
        /// </summary>
        public const UInt32 NativeWifiClientVersionXpSp2 = 1;
        public const UInt32 NativeWifiClientVersionLonghorn = 2;

        /// <summary>
        /// clientVersion takes one of the two constants above, and negotiatedVersion reports what
        /// the service accepted. The returned handle is needed by every other call here and must be
        /// closed with WlanCloseHandle exactly once. pReserved must be IntPtr.Zero.
        /// </summary>
        [DllImport("Wlanapi.dll")]
        public static extern int WlanOpenHandle(
                                                [In] UInt32 clientVersion,
                                                [In, Out] IntPtr pReserved,
                                                out UInt32 negotiatedVersion,
                                                out IntPtr clientHandle);

        /// <summary>
        /// Closing the handle ends any notification registration made through it. Buffers already
        /// returned still have to be released with WlanFreeMemory.
        /// </summary>
        [DllImport("wlanapi.dll")]
        public static extern int WlanCloseHandle(
                                                 [In]     IntPtr clientHandle,
                                                 [In, Out] IntPtr pReserved);

        /// <summary>
        /// The result is NativeWifiInterfaceInfoListHeader followed by the entries. An adapter-less
        /// machine yields a count of zero, not an error, and the list must still be released.
        /// </summary>
        [DllImport("Wlanapi.dll")]
        public static extern int WlanEnumInterfaces(
                                                    [In] IntPtr clientHandle,
                                                    [In, Out] IntPtr pReserved,
                                                    out IntPtr ppInterfaceList);

        /// <summary>
        /// UnmanagedType.LPStruct on a Guid makes the marshaler pass a pointer to a copy of the 16
        /// bytes, which is what the native parameter expects. Without it the Guid would be pushed
        /// by value. The same attribute carries this meaning on every interfaceGuid parameter
        /// below. ppData is allocated by the service, holds dataSize bytes laid out by the opcode's
        /// data type, and must be released with WlanFreeMemory.
        /// </summary>
        [DllImport("Wlanapi.dll")]
        public static extern int WlanQueryInterface(
                                                    [In] IntPtr clientHandle,
                                                    [In, MarshalAs(UnmanagedType.LPStruct)] Guid interfaceGuid,
                                                    [In] NativeWifiInterfaceOpcode opCode,
                                                    [In, Out] IntPtr pReserved,
                                                    out int dataSize,
                                                    out IntPtr ppData,
                                                    out NativeWifiApiOpcodeValueType wlanApiOpcodeValueType);

        /// <summary>
        /// pData stays owned by the caller and must hold exactly the type named for the opcode,
        /// with dataSize equal to its byte size. For example, a Boolean opcode takes a 4-byte
        /// native BOOL, not a 1-byte value. pReserved must be IntPtr.Zero.
        /// </summary>
        [DllImport("Wlanapi.dll")]
        public static extern int WlanSetInterface(
                                                  [In]     IntPtr clientHandle,
                                                  [In, MarshalAs(UnmanagedType.LPStruct)] Guid interfaceGuid,
                                                  [In]     NativeWifiInterfaceOpcode opCode,
                                                  [In]     UInt32 dataSize,
                                                  [In]      IntPtr pData,
                                                  [In, Out]  IntPtr pReserved);

        /// <summary>
        /// The call only starts a scan and returns. Completion arrives later as the ACM
        /// notification EScanComplete or EScanFail, so results read straight after this call may
        /// still be the previous ones. Pass IntPtr.Zero for pDot11Ssid and pIeData to scan without
        /// a target SSID or extra elements.
        /// </summary>
        [DllImport("wlanapi.dll")]
        public static extern int WlanScan(
                                          [In] IntPtr clientHandle,
                                          [In, MarshalAs(UnmanagedType.LPStruct)] Guid interfaceGuid,
                                          [In] IntPtr pDot11Ssid,
                                          [In] IntPtr pIeData,
                                          [In, Out] IntPtr pReserved
                );

        [DllImport("Wlanapi.dll")]
        public static extern int WlanGetAvailableNetworkList(
                                                             [In] IntPtr clientHandle,
                                                             [In, MarshalAs(UnmanagedType.LPStruct)] Guid interfaceGuid,
                                                             [In] NativeWifiGetAvailableNetworkFlags flags,
                                                             [In, Out] IntPtr reservedPtr,
                                                             out IntPtr availableNetworkListPtr);

        /// <summary>
        /// On schema or security errors the numeric return value alone is not specific, and
        /// apiReasonCode says which part failed. Pass it to WlanReasonCodeToString for text. With
        /// overwrite false, an existing profile of the same name makes the call fail.
        /// </summary>
        [DllImport("Wlanapi.dll")]
        public static extern int WlanSetProfile(
                                                [In] IntPtr clientHandle,
                                                [In, MarshalAs(UnmanagedType.LPStruct)] Guid interfaceGuid,
                                                [In] NativeWifiProfileFlags flags,
                                                [In, MarshalAs(UnmanagedType.LPWStr)] string profileXml,
                                                [In][Optional, MarshalAs(UnmanagedType.LPWStr)] string allUserProfileSecurity,
                                                [In] Boolean overwrite,
                                                [In] IntPtr pReserved, out NativeWifiApiReasonCode apiReasonCode);

        /// <summary>
        /// E_INVALIDARGUMENT: The XML is not valid.
        /// E_ACCESSDENIED: The caller does not have the required permission to complete this operation.
        /// ERROR_PROFILE_NOT_FOUND: The profile name could not be found.
        /// ERROR_INVALID_PARAMETER: If both the WLAN_PROFILE_GET_PLAINTEXT_KEY flag and the WLAN_PROFILE_USER flag are set. The caller cannot provide user credentials when getting a plaintext key.
        /// Other error code: As defined in Winerror.h.
        /// 
        /// Windows Server 2008, Windows Vista, Windows Server 2003, or Windows XP with SP2: Support for ERROR_PROFILE_NOT_FOUND, ERROR_INVALID_PARAMETER and E_ACCESSDENIED begins on Windows Vista SP1.
        /// </summary>
        [DllImport("Wlanapi.dll")]
        public static extern int WlanGetProfile(
                                                [In] IntPtr clientHandle,
                                                [In, MarshalAs(UnmanagedType.LPStruct)] Guid interfaceGuid,
                                                [In, MarshalAs(UnmanagedType.LPWStr)] string profileName,
                                                [In] IntPtr pReserved,
                                                out IntPtr profileXml,
                                                [Optional] out NativeWifiProfileFlags flags,
                                                [Optional] out NativeWifiAccess grantedAccess
                                                );

        /// <summary>
        /// The result is NativeWifiProfileInfoListHeader followed by the entries in preference
        /// order, and it must be released with WlanFreeMemory.
        /// </summary>
        [DllImport("wlanapi.dll")]
        public static extern int WlanGetProfileList(
                                                    [In] IntPtr clientHandle,
                                                    [In, MarshalAs(UnmanagedType.LPStruct)] Guid interfaceGuid,
                                                    [In] IntPtr pReserved,
                                                    out IntPtr profileList
                                                    );

        /// <summary>
        /// Every buffer the service returns through an out IntPtr must be released here exactly
        /// once, after its contents have been copied into managed objects. This covers interface,
        /// network, profile and BSS lists, profile XML and query data. Reading a pointer after it
        /// is freed is undefined.
        /// </summary>
        [DllImport("Wlanapi.dll")]
        public static extern void WlanFreeMemory(IntPtr pMemory);

        /// <summary>
        /// bufferSize is the capacity of stringBuffer in characters and must not exceed it, or the
        /// native side may write past the buffer.
        /// </summary>
        [DllImport("Wlanapi.dll")]
        public static extern int WlanReasonCodeToString(
                                                        [In] NativeWifiApiReasonCode apiReasonCode,
                                                        [In] int bufferSize,
                                                        [In, Out] StringBuilder stringBuffer,
                                                        IntPtr pReserved);

        /// <summary>
        /// Registering again replaces the previous set of sources, whose value is returned in
        /// prevNotifSource. Passing ENone stops notifications for this handle. callbackContext is
        /// handed back unchanged as the context argument of each callback.
        /// </summary>
        [DllImport("wlanapi.dll")]
        public static extern int WlanRegisterNotification(
                                                          [In] IntPtr clientHandle,
                                                          [In] NativeWifiNotificationSource notifSource,
                                                          [In] bool ignoreDuplicate,
                                                          [In] NativeWifiNotificationCallbackDelegate funcCallback,
                                                          [In] IntPtr callbackContext,
                                                          [In] IntPtr reserved,
                                                          out NativeWifiNotificationSource prevNotifSource);

        /// <summary>
        /// Success means only that the request was accepted. The outcome arrives later as ACM
        /// EConnectionComplete or EConnectionAttemptFail, whose data carries the failure reason.
        /// The profile string is marshaled as a UTF-16 pointer that stays valid only for the
        /// duration of this call.
        /// </summary>
        [DllImport("wlanapi.dll")]
        public static extern int WlanConnect(
                                             [In] IntPtr clientHandle,
                                             [In, MarshalAs(UnmanagedType.LPStruct)] Guid interfaceGuid,
                                             [In] ref NativeWifiConnectionParameters connectionParameters,
                                             IntPtr pReserved);

        [DllImport("wlanapi.dll")]
        public static extern int WlanDisconnect(
                                                [In] IntPtr clientHandle,
                                                [In, MarshalAs(UnmanagedType.LPStruct)] Guid interfaceGuid,
                                                IntPtr pReserved);

        /// <summary>
        /// The profile name is matched against the names WlanGetProfileList reports for this
        /// interface.
        /// </summary>
        [DllImport("Wlanapi.dll")]
        public static extern int WlanDeleteProfile(
                                                   [In] IntPtr clientHandle,
                                                   [In, MarshalAs(UnmanagedType.LPStruct)] Guid interfaceGuid,
                                                   [In, MarshalAs(UnmanagedType.LPWStr)] string profileName,
                                                   IntPtr reservedPtr);

        /// <summary>
        /// Both buffers belong to the caller and the sizes are in bytes. The number of bytes
        /// actually written comes back through dwBytesReturned.
        /// </summary>
        [DllImport("wlanapi.dll")]
        public static extern int WlanIhvControl(
                                                [In] IntPtr clientHandle,
                                                [In, MarshalAs(UnmanagedType.LPStruct)] Guid interfaceGuid,
                                                [In] NativeWifiIhvControlType ihvType,
                                                [In] int inBufferSize,
                                                [In, Out] IntPtr inBuffer,
                                                [In] int outBufferSize,
                                                [In, Out] IntPtr outBuffer,
                                                out IntPtr dwBytesReturned);

        /// <summary>
        /// With dot11SsidInt set to IntPtr.Zero the service returns entries for every SSID and
        /// ignores the BSS type and security arguments. The result starts with
        /// NativeWifiBssListHeader and must be released with WlanFreeMemory.
        /// </summary>
        [DllImport("wlanapi.dll")]
        public static extern int WlanGetNetworkBssList(
                                                       [In] IntPtr clientHandle,
                                                       [In, MarshalAs(UnmanagedType.LPStruct)] Guid interfaceGuid,
                                                       [In] IntPtr dot11SsidInt,
                                                       [In] WlanDot11BssType wlanDot11BssType,
                                                       [In] bool securityEnabled,
                                                       IntPtr reservedPtr,
                                                       out IntPtr wlanBssList);


        /// <summary>
        /// Zero means success. Any other value becomes a Win32Exception whose message is the system
        /// text for that code. DebuggerStepThrough keeps the debugger from stopping inside this
        /// helper.
        /// </summary>
        [DebuggerStepThrough]
        internal static void ThrowIfError(int win32ErrorCode) {
            if (win32ErrorCode != 0) {
                throw new Win32Exception(win32ErrorCode);
            }
        }

        #region NATIVE WIFI DEFINITIONS

        #region STRUCTS

        /// <summary>
        /// Two uint values make this header 8 bytes, and the first network entry starts directly
        /// after it. Entry i is at the list pointer + 8 + i * Marshal.SizeOf of
        /// NativeWifiApiAvailableNetwork, for i from 0 to NumberOfItems - 1. A count of zero means
        /// there is nothing to read past the header.
        /// </summary>
        internal struct NativeWifiAvailableNetworkListHeader {
            public uint NumberOfItems { get; set; }

            public uint Index { get; set; }
        }

        /// <summary>
        /// With CharSet.Unicode each ByValTStr character is two bytes, so profileName takes 512
        /// bytes inline. Under sequential layout the marshaled layout follows declaration order,
        /// and the hidden fields behind auto-properties count too, so reordering members changes
        /// which native bytes each one receives.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public struct NativeWifiApiAvailableNetwork {
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
            readonly string profileName;

            /// <summary>
            /// dot11Ssid of the BSS network, or of one of the BSS networks if the network name is associated with multiple BSSs.
            /// </summary>
            readonly WlanDot11Ssid _wlanDot11Ssid;

            /// <summary>
            /// Get BSS infrastructure type (infrastructure or adhoc).
            /// </summary>
            public WlanDot11BssType WlanDot11BssType { get; set; }

            /// <summary>
            /// The number of BSSIDs in the network.
            /// </summary>
            readonly uint numberOfBssids;

            /// <summary>
            /// Get flag indicating if the network is connectable.
            /// </summary>
            public bool NetworkConnectable { get; set; }

            /// <summary>
            /// This reason only carries meaning when NetworkConnectable is false.
            /// </summary>
            public NativeWifiApiReasonCode NativeWifiApiNotConnectableReason { get; set; }

            private uint NumberOfPhyTypes { get; set; }

            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
            readonly WlanDot11PhyType[] _wlanDot11PhyTypes;

            /// <summary>
            /// Get available network's PHY (physical layer) types.
            /// </summary>
            public WlanDot11PhyType[] WlanDot11PhyTypes {
                get {
                    WlanDot11PhyType[] localWlanDot11PhyTypes = new WlanDot11PhyType[NumberOfPhyTypes];
                    // The getter returns a fresh array, so callers cannot change the struct's
                    // copy. It throws if the struct was never filled by the marshaler, which
                    // leaves the array null, or if NumberOfPhyTypes exceeds the 8 marshaled slots.
                    Array.Copy(_wlanDot11PhyTypes, localWlanDot11PhyTypes, NumberOfPhyTypes);
                    return localWlanDot11PhyTypes;
                }
            }

            /// <summary>
            /// Get flag indicating if there are more PHY types for this network.
            /// If flag is set then you need to call WlanGetProfile to get the complete list of PHY types.
            /// </summary>
            public bool MorePhyTypes { get; set; }

            /// <summary>
            /// Get signal quality of wireless network.
            /// </summary>
            public uint WlanSignalQuality { get; set; }

            /// <summary>
            /// Get flag indicating if security should be enabled.
            /// </summary>
            public bool SecurityEnabled { get; set; }

            /// <summary>
            /// Get default authentication algorithm.
            /// </summary>
            public WlanDot11AuthAlgorithm WlanDot11DefaultAuthAlgorithm { get; set; }

            /// <summary>
            /// Get default cipher algorithm.
            /// </summary>
            public WlanDot11CipherAlgorithm WlanDot11DefaultCipherAlgorithm { get; set; }

            public NativeWifiAvailableNetworkFlags Flags { get; set; }

            public uint Reserved { get; set; }
        }

        /// <summary>
        /// These fields must keep this order and these widths: the native callback hands this block
        /// over by reference. dataPtr points to DataSize bytes whose layout depends on the source
        /// and code, for example NativeWifiConnectionNotificationData for ACM codes 10 and 11.
        /// </summary>
        public struct NativeWifiNotificationData {
            public NativeWifiNotificationSource NotificationSource;
            public int notificationCode;
            public Guid interfaceGuid;
            public int DataSize;
            public IntPtr dataPtr;

            /// <summary>
            /// The raw code is only meaningful together with its source. ACM and MSM codes come
            /// back as their enums. Every other source, including EOneX and any combined flag
            /// value, comes back as a boxed int that callers must cast themselves.
            /// </summary>
            public object NotificationCode {
                get {
                    switch (this.NotificationSource) {
                        case NativeWifiNotificationSource.EAcm: {
                            return (NativeWifiNotificationCodeAcm)notificationCode;
                        }

                        case NativeWifiNotificationSource.EMsm: {
                            return (NativeWifiNotificationCodeMsm)notificationCode;
                        }
                        default: {
                            return (int)notificationCode;
                        }
                    }
                }
                // The setter unboxes, so the value must be a boxed int or an enum whose underlying
                // type is int. A boxed long or any other type throws InvalidCastException.
                // NotificationSource is not changed, so set it first if the code should be read
                // back as an enum.
                set {
                    this.notificationCode = (int)value;
                }
            }
        }

        /// <summary>
        /// Bit 15 of each rate marks a basic rate and bits 14 to 0 count 500 kb/s steps. For
        /// example, 0x800C masks to 12, which GetRateInMbps returns as 6.0 Mbps. GetRateInMbps does
        /// not check the index against rateSetLength, so an index past the valid count reads
        /// undefined data, and one past 125 throws.
        /// </summary>
        struct NativeWifiRateSet {
            readonly uint rateSetLength;

            /// <summary>
            /// The native rate array is always 126 UInt16 values, 252 bytes. Only the first
            /// rateSetLength / 2 entries hold data; the rest are undefined and must not be read as
            /// rates.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 126)]
            readonly UInt16[] rateSet;

            /// <summary>
            /// Get supported wireless LAN rates.
            /// </summary>
            public UInt16[] Rates {
                get {
                    // rateSetLength counts bytes, not entries, and each rate is a UInt16 of two
                    // bytes, so the length is halved. For example, a length of 8 gives 4 rates. An
                    // odd length drops its last byte.
                    UInt16[] localRates = new UInt16[rateSetLength / 2];
                    Array.Copy(rateSet, localRates, localRates.Length);
                    return localRates;
                }
            }

            /// <summary>
            /// Get supported wireless LAN rate.
            /// </summary>
            /// <param name="rate">Index from 0 to 125 inclusive</param>
            /// <remarks>
            //    Bit 15 of each octet indicates whether this rate is a basic rate (1) or an operational rate(0).
            //    Bits 14–0 of each octet encode the rate in units of 500 kb/s; for example, 2 Mb/s = 0x04, and 5.5 Mb/s = 0x0B.
            /// </remarks>
            public double GetRateInMbps(int rate) {
                // Mask 15th bit to 0.
                UInt16 localRate = (UInt16)(rateSet[rate] & 0x7FFF);

                // Return Mbps
                return (double)localRate * 0.5;
            }
        }
        #endregion STRUCTS

        #region ENUMS
        /// <summary>
        /// These values share bits, so they are not independent flags. EWriteAccess 0x70023 and
        /// EExecuteAccess 0x20021 both contain EReadAccess 0x20001. A test such as (granted &amp;
        /// EReadAccess) == EReadAccess is true for all three. Test for the widest access first.
        /// </summary>
        [Flags]
        public enum NativeWifiAccess : int {
            /// <summary>
            /// Specifies read access.
            /// </summary>
            EReadAccess = 0x00020001,

            /// <summary>
            /// Specifies execute access.
            /// </summary>
            EExecuteAccess = 0x00020021,
            /// <summary>
            /// Specifies write access.
            /// </summary>
            EWriteAccess = 0x00070023
        }

        public enum NativeWifiAdhocNetworkState : int {
            /// <summary>
            /// Specifies that the ad hoc network is formed.
            /// </summary>
            EFormed = 0,
            /// <summary>
            /// Specifies that a station is joined to an ad hoc network.
            /// </summary>
            EConnected
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct NativeWifiApiAssociationAttributes {
            public WlanDot11Ssid wlanDot11Ssid;

            public WlanDot11BssType wlanDot11BssType;

            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 6)]
            public byte[] dot11Bssid;

            public WlanDot11PhyType wlanDot11PhyType;

            /// <summary>
            /// Provides the base index of the MIB table containing information about the current BSSID. For more information See [802.11]
            /// </summary>
            public uint dot11PhyIndex;

            /// <summary>
            /// Quality runs from 0 to 100 and maps linearly to RSSI from -100 dBm to -50 dBm. For
            /// example, 50 corresponds to about -75 dBm.
            /// </summary>
            public uint wlanSignalQuality;

            /// <summary>
            /// Specifies the current receive rate for this connection, in units of 500 kilobits (Kbits)/second.
            /// </summary>
            public uint rxRate;

            /// <summary>
            /// Specifies the current transmit rate for this connection, in units of 500 kilobits (Kbits)/second.
            /// </summary>
            public uint txRate;
        }

        public enum NativeWifiApiOpcodeValueType : int {
            /// <summary>
            /// The opcode can be queried only.
            /// </summary>
            EQueryOnly = 0,

            /// <summary>
            /// The opcode can be set by the current group policy setting.
            /// </summary>
            ESetByGroupPolicy = 1,

            /// <summary>
            /// The opcode can be set by the current user policy setting.
            /// </summary>
            ESetByUser = 2,

            /// <summary>
            /// The opcode is invalid.
            /// </summary>
            EInvalid = 3
        }

        /// <summary>
        /// Each component owns a block of 0x10000 codes, and codes from base + 0x8000 upward belong
        /// to the connect phase of that component. For example, EKeyMismatch is 0x20000 + 32781 =
        /// 0x2800D, which lies past EAcConnectBase 0x28000 and before EAcEnd 0x2FFFF. Range checks
        /// should treat base and end as inclusive.
        /// </summary>
        public enum NativeWifiApiReasonCode : int {
            /// <summary>
            /// Operation succeeded. No failure reason code is available.
            /// </summary>
            ESuccess = 0,
            /// <summary>
            /// Operation failed. Failure reason code is unknown. Check the logs for more information.
            /// </summary>
            EUnknown = 0x00010001,
            /// <summary>
            /// Range per network component.
            /// </summary>
            ERangeSize = 0x00010000,
            /// <summary>
            /// Base for ACM reason codes.
            /// </summary>
            EBase = 0x00020000,
            /// <summary>
            /// Base for ACM reason codes.
            /// </summary>
            EAcBase = 0x00020000,
            EAcConnectBase = 0x00028000,
            EAcEnd = 0x0002FFFF,
            EProfileBase = 0x00080000,
            EProfileConnectBase = 0x00088000,
            EProfileEnd = 0x0008FFFF,
            EMsmBase = 0x00030000,
            EMsmConnectBase = 0x00038000,
            EMsmEnd = 0x0003FFFF,
            EMsmsecBase = 0x00040000,
            EMsmsecConnectBase = 0x00048000,
            EMsmsecEnd = 0x0004FFFF,
            /// <summary>
            /// The network is not available or incompatible with the configuration.
            /// </summary>
            ENetworkNotCompatible = EAcBase + 1,
            EProfileNotCompatible = EAcBase + 2,
            /// <summary>
            /// No auto-connect for this network.
            /// </summary>
            ENoAutoConnection = EAcBase + 32769,
            /// <summary>
            /// The network is not visible, or does not broadcast.
            /// </summary>
            ENotVisible = EAcBase + 32770,
            /// <summary>
            /// Not allowed by group policy
            /// </summary>
            EGpDenied = EAcBase + 32771,
            /// <summary>
            /// Current user has blocked this network.
            /// </summary>
            EUserDenied = EAcBase + 32772,
            /// <summary>
            /// Security settings do not allow association.
            /// </summary>
            EBssTypeNotAllowed = EAcBase + 32773,
            /// <summary>
            /// Failed previously.  Auto-connect will retry.
            /// </summary>
            EInFailedList = EAcBase + 32774,
            /// <summary>
            /// In failed list too long.  Auto-connect will retry.
            /// </summary>
            EInBlockedList = EAcBase + 32775,
            ESsidListTooLong = EAcBase + 32776,
            /// <summary>
            /// Connection call failed and will be retried.
            /// </summary>
            EConnectCallFail = EAcBase + 32777,
            /// <summary>
            /// Scan call failed and will be retired.
            /// </summary>
            EScanCallFail = EAcBase + 32778,
            /// <summary>
            /// The network is no longer available.
            /// </summary>
            ENetworkNotAvailable = EAcBase + 32779,
            /// <summary>
            /// The profile changed or was deleted or a command was pending.
            /// </summary>
            EProfileChangedOrDeleted = EAcBase + 32780,
            /// <summary>
            /// A key mismatch problem was detected.
            /// </summary>
            EKeyMismatch = EAcBase + 32781,
            /// <summary>
            /// The user did not respond to or cancelled the credentials dialog.
            /// </summary>
            EUserNotRespond = EAcBase + 32782,
            /// <summary>
            /// Profile schema is not valid.
            /// </summary>
            EInvalidProfileSchema = EProfileBase + 1,
            EProfileMissing = EProfileBase + 2,
            EInvalidProfileName = EProfileBase + 3,
            EInvalidProfileType = EProfileBase + 4,
            EInvalidPhyType = EProfileBase + 5,
            EMsmSecurityMissing = EProfileBase + 6,
            EIhvSecurityNotSupported = EProfileBase + 7,
            EIhvOuiMismatch = EProfileBase + 8,
            EIhvOuiMissing = EProfileBase + 9,
            EIhvSettingsMissing = EProfileBase + 10,
            EConflictSecurity = EProfileBase + 11,
            ESecurityMissing = EProfileBase + 12,
            /// <summary>
            /// Only infrastructure or an independent network can be specified.
            /// </summary>
            EInvalidBssType = EProfileBase + 13,
            EInvalidAdhocConnectionMode = EProfileBase + 14,
            ENonBroadcastSetForAdhoc = EProfileBase + 15,
            /// <summary>
            /// Should not be set.  Will be ignored on Windows Vista.
            /// </summary>
            EAutoSwitchSetForAdhoc = EProfileBase + 16,
            EAutoSwitchSetForManualConnection = EProfileBase + 17,
            EIhvSecurityOnexMissing = EProfileBase + 18,
            EProfileSsidInvalid = EProfileBase + 19,
            ETooManySsid = EProfileBase + 20,
            EUnsupportedSecuritySetByOs = EMsmBase + 1,
            EUnsupportedSecuritySet = EMsmBase + 2,
            EBssTypeUnmatch = EMsmBase + 3,
            EPhyTypeUnmatch = EMsmBase + 4,
            EDatarateUnmatch = EMsmBase + 5,
            EUserCancelled = EMsmConnectBase + 1,
            EAssociationFailure = EMsmConnectBase + 2,
            EAssociationTimeout = EMsmConnectBase + 3,
            EPreSecurityFailure = EMsmConnectBase + 4,
            EStartSecurityFailure = EMsmConnectBase + 5,
            ESecurityFailure = EMsmConnectBase + 6,
            ESecurityTimeout = EMsmConnectBase + 7,
            ERoamingFailure = EMsmConnectBase + 8,
            ERoamingSecurityFailure = EMsmConnectBase + 9,
            EAdhocSecurityFailure = EMsmConnectBase + 10,
            EDriverDisconnected = EMsmConnectBase + 11,
            EDriverOperationFailure = EMsmConnectBase + 12,
            EIhvNotAvailable = EMsmConnectBase + 13,
            EIhvNotResponding = EMsmConnectBase + 14,
            EDisconnectTimeout = EMsmConnectBase + 15,
            EInternalFailure = EMsmConnectBase + 16,
            EUiRequestTimeout = EMsmConnectBase + 17,
            /// <summary>
            /// Too many security connection attempts.
            /// </summary>
            ETooManySecurityAttempts = EMsmConnectBase + 18,
            /// <summary>
            /// EMsmsecMin and EMsmsecMax duplicate EMsmsecBase and EMsmsecEnd so that range checks
            /// can be written against either pair.
            /// </summary>
            EMsmsecMin = EMsmsecBase,
            /// <summary>
            /// Bip key index should be 4 or 5.
            /// </summary>
            EMsmsecProfileInvalidKeyIndex = EMsmsecBase + 1,
            EMsmsecProfilePskPresent = EMsmsecBase + 2,
            /// <summary>
            /// The WEP key is not the correct length.
            /// </summary>
            EMsmsecProfileKeyLength = EMsmsecBase + 3,
            /// <summary>
            /// The PSK is not the correct length.
            /// </summary>
            EMsmsecProfilePskLength = EMsmsecBase + 4,
            EMsmsecProfileNoAuthCipherSpecified = EMsmsecBase + 5,
            EMsmsecProfileTooManyAuthCipherSpecified = EMsmsecBase + 6,
            EMsmsecProfileDuplicateAuthCipher = EMsmsecBase + 7,
            EMsmsecProfileRawdataInvalid = EMsmsecBase + 8,
            EMsmsecProfileInvalidAuthCipher = EMsmsecBase + 9,
            EMsmsecProfileOnexDisabled = EMsmsecBase + 10,
            EMsmsecProfileOnexEnabled = EMsmsecBase + 11,
            EMsmsecProfileInvalidPmkcacheMode = EMsmsecBase + 12,
            EMsmsecProfileInvalidPmkcacheSize = EMsmsecBase + 13,
            EMsmsecProfileInvalidPmkcacheTtl = EMsmsecBase + 14,
            EMsmsecProfileInvalidPreauthMode = EMsmsecBase + 15,
            EMsmsecProfileInvalidPreauthThrottle = EMsmsecBase + 16,
            EMsmsecProfilePreauthOnlyEnabled = EMsmsecBase + 17,
            /// <summary>
            /// Neither the network card nor the driver supports the requested security mode.
            /// </summary>
            EMsmsecCapabilityNetwork = EMsmsecBase + 18,
            EMsmsecCapabilityNic = EMsmsecBase + 19,
            EMsmsecCapabilityProfile = EMsmsecBase + 20,
            EMsmsecCapabilityDiscovery = EMsmsecBase + 21,
            /// <summary>
            /// The passphrase contains characters that cannot be interpreted.
            /// </summary>
            EMsmsecProfilePassphraseChar = EMsmsecBase + 22,
            /// <summary>
            /// The keymaterial contains characters that cannot be interpreted.
            /// </summary>
            EMsmsecProfileKeymaterialChar = EMsmsecBase + 23,
            EMsmsecProfileWrongKeytype = EMsmsecBase + 24,
            EMsmsecMixedCell = EMsmsecBase + 25,
            EMsmsecProfileAuthTimersInvalid = EMsmsecBase + 26,
            EMsmsecProfileInvalidGkeyIntv = EMsmsecBase + 27,
            EMsmsecTransitionNetwork = EMsmsecBase + 28,
            EMsmsecProfileKeyUnmappedChar = EMsmsecBase + 29,
            EMsmsecCapabilityProfileAuth = EMsmsecBase + 30,
            EMsmsecCapabilityProfileCipher = EMsmsecBase + 31,
            EMsmsecUiRequestFailure = EMsmsecConnectBase + 1,
            EMsmsecAuthStartTimeout = EMsmsecConnectBase + 2,
            EMsmsecAuthSuccessTimeout = EMsmsecConnectBase + 3,
            EMsmsecKeyStartTimeout = EMsmsecConnectBase + 4,
            EMsmsecKeySuccessTimeout = EMsmsecConnectBase + 5,
            EMsmsecM3MissingKeyData = EMsmsecConnectBase + 6,
            EMsmsecM3MissingIe = EMsmsecConnectBase + 7,
            EMsmsecM3MissingGrpKey = EMsmsecConnectBase + 8,
            EMsmsecPrIeMatching = EMsmsecConnectBase + 9,
            EMsmsecSecIeMatching = EMsmsecConnectBase + 10,
            EMsmsecNoPairwiseKey = EMsmsecConnectBase + 11,
            EMsmsecG1MissingKeyData = EMsmsecConnectBase + 12,
            EMsmsecG1MissingGrpKey = EMsmsecConnectBase + 13,
            EMsmsecPeerIndicatedInsecure = EMsmsecConnectBase + 14,
            EMsmsecNoAuthenticator = EMsmsecConnectBase + 15,
            EMsmsecNicFailure = EMsmsecConnectBase + 16,
            EMsmsecCancelled = EMsmsecConnectBase + 17,
            EMsmsecKeyFormat = EMsmsecConnectBase + 18,
            EMsmsecDowngradeDetected = EMsmsecConnectBase + 19,
            EMsmsecPskMismatchSuspected = EMsmsecConnectBase + 20,
            EMsmsecForcedFailure = EMsmsecConnectBase + 21,
            EMsmsecSecurityUiFailure = EMsmsecConnectBase + 22,
            EMsmsecMax = EMsmsecEnd
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct NativeWifiApiSecurityAttributes {
            /// <summary>
            /// A native BOOL is 4 bytes. The attribute states that width explicitly, and the
            /// struct's size depends on it.
            /// </summary>
            [MarshalAs(UnmanagedType.Bool)]
            public readonly bool securityEnabled;
            [MarshalAs(UnmanagedType.Bool)]
            public readonly bool oneXEnabled;
            public readonly WlanDot11AuthAlgorithm wlanDot11AuthAlgorithm;
            public readonly WlanDot11CipherAlgorithm wlanDot11CipherAlgorithm;
        }

        /// <summary>
        /// Both bits can be set together. A connected network with a stored profile reports 3.
        /// </summary>
        [Flags]
        public enum NativeWifiAvailableNetworkFlags : int {
            EConnected = 1,
            HasProfile = 2
        }

        /// <summary>
        /// Entries follow one another at a fixed stride of the marshaled struct size. Information
        /// element bytes are stored elsewhere in the same buffer, at ieOffset from the start of
        /// this entry and ieSize bytes long, so they are not part of the stride.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct NativeWifiBssEntry {
            /// <summary>
            /// dot11Ssid this BSS belongs to
            /// </summary>
            readonly WlanDot11Ssid _wlanDot11Ssid;

            readonly uint phyId;

            /// <summary>
            /// Six bytes of the access point MAC address, in transmission order.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 6)]
            public readonly byte[] dot11Bssid;

            readonly WlanDot11BssType WlanDot11BssType;

            readonly WlanDot11PhyType _wlanDot11BssPhyType;

            /// <summary>
            /// Received signal strength in dBm. This is a negative value.  That is, a strong signal with appear like -10dBm whereas a weak signal may read -80dBm.
            /// </summary>
            public readonly int rssi;

            /// <summary>
            /// Link quality reported by the adapter. This value is between 0 and 100.
            /// </summary>
            public readonly uint linkQuality;

            /// <summary>
            /// Indicates whether the network is connectable or not [only true if the network is connectable].
            /// </summary>
            [MarshalAs(UnmanagedType.U1)]
            public readonly bool inRegDomain;

            /// <summary>
            /// Measured in 802.11 time units of 1024 microseconds, so a typical value of 100 means
            /// 102.4 ms.
            /// </summary>
            public readonly ushort beaconPeriod;

            /// <summary>
            /// Timestamp from the 802.11 beacon frame.
            /// </summary>
            public readonly ulong timestamp;

            /// <summary>
            /// Local time when beacon frame was received. It's local host value of KeQueryPerformanceCounter when a beacon is received from MAC.
            /// </summary>
            public readonly ulong hostTimestamp;

            /// <summary>
            /// This is the 802.11 capability field as a bit mask. For example, bit 0 marks an
            /// infrastructure BSS, bit 1 an independent BSS, and bit 4 a network that requires
            /// privacy.
            /// </summary>
            public readonly ushort capabilityInformation;

            /// <summary>
            /// Center Frequency (in Kilohertz) of this BSS
            /// </summary>
            public readonly uint chCenterFrequency;

            readonly NativeWifiRateSet _nativeWifiRateSet;

            readonly uint ieOffset;

            readonly uint ieSize;
        }

        /// <summary>
        /// The header is 8 bytes, and BSS entries start right after it. totalSize covers the whole
        /// buffer, including information element data.
        /// </summary>
        internal struct NativeWifiBssListHeader {
            readonly uint totalSize;

            internal readonly uint numberOfItems;
        }

        /// <summary>
        /// The options combine with |, and zero requests none of them.
        /// </summary>
        [Flags]
        public enum NativeWifiConnectionFlags : int {
            /// <summary>
            /// Connect to a network that is not broadcasting its SSID.
            /// </summary>
            EHiddenNetwork = 0x00000001,

            /// <summary>
            /// Connect only to an ad hoc network.
            /// </summary>
            EAdhocJoinOnly = 0x00000002,

            /// <summary>
            /// Ignore the privacy bit when connecting to the network.
            /// </summary>
            EIgnorePrivacyBit = 0x00000004,

            EEapolPassthrough = 0x00000008
        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public struct NativeWifiConnectionNotificationData {
            readonly NativeWifiConnectionMode wlanWifiConnectionMode;

            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
            readonly string profileName;

            readonly WlanDot11Ssid _wlanDot11Ssid;

            readonly WlanDot11BssType WlanDot11BssType;

            readonly bool securityEnabled;

            /// <summary>
            /// Pass this to WlanReasonCodeToString or NativeWifiException for readable text.
            /// ESuccess means the attempt did not fail.
            /// </summary>
            public readonly NativeWifiApiReasonCode nativeWifiApiReasonCode;

            readonly uint flags;

            // (optional) XML presentation of the profile that is used for the connection
            // set to null if there is no profile XML
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 1)]
            public string profileXml;
        }

        /// <summary>
        /// The numeric order from 0 to 5 matches the native values and must not change. EProfile
        /// needs the name of a stored profile. With ETemporaryProfile the profile field carries
        /// profile XML instead of a name.
        /// </summary>
        public enum NativeWifiConnectionMode : int {
            /// <summary>
            /// Connect using a profile; that is, persistent connection.  The profile must exist in the profile store.
            /// </summary>
            EProfile = 0,
            ETemporaryProfile,
            /// <summary>
            /// Connect to any available secure network, no profile required.  This is similar to specifying DOT11_BSS_TYPE of dot11_BSS_type_any and non-empty security settings.  For legacy NDIS drivers, the security settings are silently ignored.
            /// </summary>
            EDiscoverySecure,
            /// <summary>
            /// Connect to any available unsecured network, no profile required. This is similar to specifying DOT11_BSS_TYPE of dot11_BSS_type_any and empty security settings.
            /// </summary>
            EDiscoveryUnsecure,
            /// <summary>
            /// Connect to a network with auto profile type. This option is only available on Windows Mobile 7 and above. If profile name is not present in the parameter, network manager will use default WLAN profile name (GUID) for the WLAN connection.
            /// </summary>
            EAuto,
            /// <summary>
            /// The invalid connection mode.
            /// </summary>
            EInvalid
        }

        /// <summary>
        /// http://msdn.microsoft.com/en-us/library/ms706589(VS.85).aspx
        /// </summary>
        public struct NativeWifiConnectionParameters {
            /// <summary>
            /// Cref="NativeWifiConnectionMode"/>.  Connection mode.
            /// </summary>
            public NativeWifiConnectionMode WlanWifiConnectionMode;

            /// <summary>
            /// Profile name is the name of the profile to use for the connection attempt
            /// </summary>
            [MarshalAs(UnmanagedType.LPWStr)]
            public string  profile;

            /// <summary>
            /// sdot11_ssid_ptr Service Set Identifier (SSID) of the desired BSS or NULL if all SSIDs are valid.
            /// </summary>
            public  IntPtr dot11SsidPtr;

            /// <summary>
            /// A pointer that requires a 32-byte aligned address.  Desired BSSID to connect to or dot11_BSSID_any, or NULL if all BSSIDs are allowed.  
            /// </summary>
            readonly IntPtr desiredBssidListPtr;

            /// <summary>
            /// Cref="WlanDot11BssType"/>.  BSS type of the desired network.  dot11_BSS_type_any signifies any BSS or IBSS type.
            /// </summary>
            public WlanDot11BssType WlanDot11BssType;

            /// <summary>
            /// Cref="NativeWifiConnectionFlags"/>.  Options for the connection attempt.  
            /// </summary>
            public NativeWifiConnectionFlags flags;
        }

        /// <summary>
        /// Zero returns the default list. The two bits add entries for stored ad hoc or manual
        /// hidden profiles even when those networks were not seen.
        /// </summary>
        [Flags]
        public enum NativeWifiGetAvailableNetworkFlags : int {
            /// <summary>
            /// Specifies to include all ad hoc network profiles in the profiles contained in the retrieved list.
            /// </summary>
            EIncludeAllAdhocProfiles = 0x00000001,

            /// <summary>
            /// Specifies to include all hidden network profiles in the profiles contained in the retrieved list.
            /// </summary>
            EIncludeAllManualHiddenProfiles = 0x00000002
        }

        public enum NativeWifiIhvControlType : int {
            /// <summary>
            /// Indicates that the IHV passthrough command is to be sent to a service executable or service DLL that is associated with a network adapter driver. The manufacturer-provided dll must be installed as part of the software driver package.  
            /// </summary>
            EWlanIhvControlTypeService = 0,

            /// <summary>
            /// Indicates that at the time the passthrough command is sent to the associated driver. The driver must be Windows Vista-supported. 
            /// </summary>
            EWlanIhvControlTypeDriver = 1
        }

        /// <summary>
        /// interfaceGuid is the key passed as interfaceGuid to every per-interface call. The
        /// description is limited to 256 UTF-16 characters, which take 512 bytes inline.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public struct NativeWifiInterfaceInfo {
            public Guid interfaceGuid;

            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
            public readonly string interfaceDescription;

            readonly NativeWifiInterfaceState isState;
        }

        /// <summary>
        /// This is the 8-byte header of the WlanEnumInterfaces list. With Unicode marshaling each
        /// NativeWifiInterfaceInfo is 16 + 512 + 4 = 532 bytes, so item i starts at the pointer + 8
        /// + i * 532.
        /// </summary>
        internal struct NativeWifiInterfaceInfoListHeader {
            public readonly UInt32 numberOfItems;

            readonly UInt32 index;
        }

        public enum NativeWifiInterfaceOpcode : int {
            /// <summary>
            /// The data type is Boolean, where a value of true specifies enabled and a value of false specifies disabled. The Auto configuration module (also known as the zero-config service) is disabled by default. Once Wireless LAN service is started, the system checks this flag to determine whether to enable the Auto configuration module. If this module is enabled, the system performs a scan (see WlanScan further below) every minute and issues a connection bid if a preferred network is in range. Because this preferred network is only an opportunistic check, a connection bid may not be issued. opCode = 1
            /// </summary>
            EAutoconfEnabled = 1,

            /// <summary>
            /// The data type is Boolean, where a value of true specifies enabled and a value of false specifies disabled. Set to true to enable the Auto configuration module to perform background scans every two minutes when the wireless adapter is not associated to a network. Set to false to disable background scanning.opCode = 2
            /// </summary>
            EBackgroundScanEnabled = 2,

            /// <summary>
            /// The data type is Boolean, where a value of true specifies enabled and a value of false specifies disabled.
            /// Set to true to inform the driver and firmware to self-manage power saving in a manner that improves the media playback experience. In power saving mode, the driver can provide quality of service (QoS) in a manner similar to the active mode, but using less power. However, the adapter might lose its association and thus require a reassociation when it wakes from the power saving mode.
            /// Set to false to inform the driver and firmware that the Auto configuration module will manage power saving based on heuristics and workload.
            /// The default setting can be changed by applications or the user.
            /// </summary>
            EMediaStreamingMode = 3,

            /// <summary>
            /// The data type is WLAN_RADIO_STATE.
            /// </summary>
            ERadioState = 4,

            /// <summary>
            /// The data type is DOT11_BSS_TYPE.
            /// </summary>
            EBssType = 5,

            /// <summary>
            /// The data type is WLAN_INTERFACE_STATE.
            /// </summary>
            EInterfaceState = 6,

            /// <summary>
            /// The data type is WLAN_CONNECTION_ATTRIBUTES.
            /// </summary>
            ECurrentConnection = 7,

            /// <summary>
            /// The data type is ULONG.
            /// </summary>
            EChannelNumber = 8,

            /// <summary>
            /// The data type is WLAN_AUTH_CIPHER_PAIR_LIST.
            /// </summary>
            ESupportedInfrastructureAuthCipherPairs = 9,

            /// <summary>
            /// The data type is WLAN_AUTH_CIPHER_PAIR_LIST.
            /// </summary>
            ESupportedAdhocAuthCipherPairs = 10,

            /// <summary>
            /// The data type is WLAN_COUNTRY_OR_REGION_STRING_LIST.
            /// </summary>
            ESupportedCountryOrRegionStringList = 11,

            /// <summary>
            /// The data type is DOT11_OPERATION_MODE.
            /// </summary>
            ECurrentOperationMode = 12,

            /// <summary>
            /// This opcode and ERssi sit in a separate numeric range from the configuration opcodes
            /// 1 to 12, so range checks on the low values do not cover them.
            /// </summary>
            EStatistics = 0x10000101,

            /// <summary>
            /// The data type is LONG.
            /// </summary>
            ERssi = 0x10000102,

            /// <summary>
            /// The data type is PVOID (an address). In response to this opcode, the wireless LAN service returns an allocated buffer that contains security-relevant driver and hardware information.
            /// </summary>
            ESecurityStart = 0x20010000,

            /// <summary>
            /// ESecurityStart and ESecurityEnd bound an inclusive range of opcodes with no
            /// individual members.
            /// </summary>
            ESecurityEnd = 0x2FFFFFFF,

            /// <summary>
            /// The data type is PVOID (an address). A caller of WlanIhvControl can pass the address of a buffer allocated by the OEM-provided ihvControl module to the driver through the opcode. The buffer contains some sort of passthrough data (or a command). The driver's IHV service interface must return a pointer to an allocated buffer that it has formatted according to the command in the input buffer.
            /// </summary>
            EIhvStart = 0x30000000,
            /// <summary>
            /// EIhvStart to EIhvEnd is likewise an inclusive range, used with WlanIhvControl.
            /// </summary>
            EIhvEnd = 0x3FFFFFFF
        }

        /// <summary>
        /// The numeric order from 0 to 7 matches the native state values, and values are compared
        /// by number.
        /// </summary>
        public enum NativeWifiInterfaceState : int {
            /// <summary>
            /// The interface is not ready to operate.
            /// </summary>
            ENotReady = 0,
            /// <summary>
            /// The interface is connected to a network.
            /// </summary>
            EConnected,
            /// <summary>
            /// The interface is the first node in an ad hoc network. No peer has connected.
            /// </summary>
            EAdHocNetworkFormed,
            /// <summary>
            /// The interface is disconnecting from the current network.
            /// </summary>
            EDisconnecting,
            /// <summary>
            /// The interface is not connected to any network.
            /// </summary>
            EDisconnected,
            /// <summary>
            /// Association is in progress. For information about association error and exception codes, see DOT11_ASSOCIATION_STATUS.
            /// </summary>
            EAssociating,
            /// <summary>
            /// Discovery is in progress.
            /// </summary>
            EDiscovering,
            /// <summary>
            /// The wireless LAN service is authenticating the connection.
            /// </summary>
            EAuthenticating
        }

        /// <summary>
        /// The native service keeps only a function pointer to this delegate. The managed instance
        /// passed to WlanRegisterNotification must stay referenced, for example in a field, for as
        /// long as the registration is active. Otherwise the garbage collector can reclaim it and a
        /// later callback jumps into freed code.
        /// </summary>
        public delegate void NativeWifiNotificationCallbackDelegate(ref NativeWifiNotificationData notificationData, IntPtr context);

        /// <summary>
        /// https://docs.microsoft.com/en-us/windows/win32/api/wlanapi/ne-wlanapi-wlan_notification_acm
        /// wlan_notification_source_acm 
        /// </summary>
        public enum NativeWifiNotificationCodeAcm : int {
            /// <summary>
            /// EAcmStart and EAcmEnd are range bounds, not events. Real ACM codes run from 1 to 27.
            /// </summary>
            EAcmStart = 0,
            /// <summary>
            /// Autoconfig has been enabled on an interface.
            ///</summary>
            EAutoconfEnabled = 1,
            /// <summary>
            /// Autoconfig has been disabled on an interface.
            ///</summary>
            EAutoconfDisabled = 2,
            /// <summary>
            /// Background scan has been enabled on an interface.
            ///</summary>
            EBackgroundScanEnabled = 3,
            /// <summary>
            /// Background scan has been disabled on an interface.
            ///</summary>
            EBackgroundScanDisabled = 4,
            /// <summary>
            /// The BSS type has changed for an interface.
            ///</summary>
            EBssTypeChange = 5,
            /// <summary>
            /// Power setting on an interface has changed.
            ///</summary>
            EPowerSettingChange = 6,
            /// <summary>
            /// A scan of an interface's list of available networks has completed.
            ///</summary>
            EScanComplete = 7,
            /// <summary>
            /// The scan operation has failed for an interface
            ///</summary>
            EScanFail = 8,
            /// <summary>
            /// A connection is about to be initiated with a wireless network.   This notification will be followed by a notification of either success (EConnectionComplete) or failure (EConnectionAttemptFail).
            ///</summary>
            EConnectionStart = 9,
            /// <summary>
            /// WLAN_NOTIFICATION_DATA.pData points to a WLAN_CONNECTION_NOTIFICATION_DATA structure describing the successful connection.
            ///</summary>
            EConnectionComplete = 10,
            /// <summary>
            /// WLAN_NOTIFICATION_DATA.pData points to a WLAN_CONNECTION_NOTIFICATION_DATA structure describing the failed connection.
            ///</summary>
            EConnectionAttemptFail = 11,
            /// <summary>
            /// The filter list has changed for an interface.  
            ///</summary>
            EFilterListChange = 12,
            /// <summary>
            /// A new interface has arrived.  
            ///</summary>
            EInterfaceArrival = 13,
            /// <summary>
            /// An interface has been removed.  
            ///</summary>
            EInterfaceRemoval = 14,
            /// <summary>
            /// An existing profile has changed. 
            ///</summary>
            EProfileChange = 15,
            /// <summary>
            /// The profile name has changed. 
            ///</summary>
            EProfileNameChange = 16,
            /// <summary>
            /// All eligible connection attempts have failed.
            ///</summary>
            EProfilesExhausted = 17,
            /// <summary>
            /// The service has determined that no wireless networks are available. 
            ///</summary>
            ENetworkNotAvailable = 18,
            /// <summary>
            /// The service has determined that wireless networks are available.
            ///</summary>
            ENetworkAvailable = 19,
            /// <summary>
            /// An interface is disconnecting.
            ///</summary>
            EDisconnecting = 20,
            /// <summary>
            /// An interface has disconnected.
            ///</summary>
            EDisconnected = 21,
            /// <summary>
            /// An adhoc network is formed or a client joins or leaves that network.
            ///</summary>
            EAdhocNetworkStateChange = 22,
            /// <summary>
            /// A profile has been unblocked. 
            ///</summary>
            EProfileUnBlocked = 23,
            /// <summary>
            /// Screen power change during indication, it is not used.
            ///</summary>
            EScreenPowerChange = 24,
            /// <summary>
            /// A profile is blocked due to multiple failed attempts.
            ///</summary>
            EProfileBlocked = 25,
            /// <summary>
            /// A scan list refresh has completed.
            ///</summary>
            EScanListRefresh = 26,
            /// <summary>
            /// Connection entered online, captive portal was detected, or connection entered constrained or hidden not connected mode.
            ///</summary>
            EOperationalStateChange = 27,
            /// <summary>
            /// Any raw ACM code at or above this bound has no member and prints as a number.
            /// </summary>
            EAcmEnd = 28
        }

        /// <summary>
        /// https://docs.microsoft.com/en-us/windows/win32/api/wlanapi/ne-wlanapi-wlan_notification_msm
        /// </summary>
        public enum NativeWifiNotificationCodeMsm : int {
            /// <summary>
            /// The client is associating with a wireless LAN network. 
            ///</summary>
            EAssociating = 1,
            /// <summary>
            /// The client is associated with a wireless LAN network. 
            ///</summary>
            EAssociated = 2,
            /// <summary>
            /// The client is authenticating with a wireless LAN network. 
            ///</summary>
            EAuthenticating = 3,
            /// <summary>
            /// A client connection to a wireless LAN network is connected. 
            ///</summary>
            EConnected = 4,
            /// <summary>
            /// A client is roaming. 
            ///</summary>
            ERoamingStart = 5,
            /// <summary>
            /// A client is roaming.
            ///</summary>
            ERoamingEnd = 6,
            /// <summary>
            /// The mobile platform's wireless radio hardware or software state has changed. 
            ///</summary>
            ERadioStateChange = 7,
            /// <summary>
            /// The signal quality of the association has changed.
            ///</summary>
            ESignalQualityChange = 8,
            /// <summary>
            /// The client is disassociating from the current wireless LAN network. 
            ///</summary>
            EDisassociating = 9,
            /// <summary>
            /// The client is disconnected.
            ///</summary>
            EDisconnected = 10,
            /// <summary>
            /// A peer has joined the network. 
            ///</summary>
            EPeerJoin = 11,
            /// <summary>
            /// A peer has left the network.
            ///</summary>
            EPeerLeave = 12,
            /// <summary>
            /// The adapter was removed or reset. 
            ///</summary>
            EAdapterRemoval = 13,
            /// <summary>
            /// The adapter has started or stopped hosting an ad hoc network.
            ///</summary>
            EAdapterOperationModeChange = 14,
            /// <summary>
            /// The link quality has degraded to the point where the client might disconnect or migrate to another connection. 
            ///</summary>
            ELinkDegraded = 15,
            /// <summary>
            /// The link quality of the current connection has been restored after degrading. 
            ///</summary>
            ELinkImproved = 16,
            /// <summary>
            /// This value is used as the ending boundary in a range.
            ///</summary>
            EEnd = 17
        }

        /// <summary>
        /// The NotificationCode getter does not map the EOneX source, so raw codes from that source
        /// must be cast to this enum by hand.
        /// </summary>
        public enum NativeWifiNotificationCodeOneX : int {
            OneXPublicNotificationBase = 0,
            /// <summary>
            /// WLAN_NOTIFICATION_DATA.pData points to an ONEX_NOTIFICATION_DATA structure.
            ///
            /// If the notification data field dwError is ERROR_INVALID_PARAMETER, WLAN_NOTIFICATION_DATA.pData points to an ONEX_RESULT_UPDATE_DATA structure.
            /// Valid on Windows XP SP2 and later. Notification source is WLAN_NOTIFICATION_SOURCE_ONEX. 
            /// </summary>
            OneXNotificationTypeResultUpdate = 1,
            /// <summary>
            /// WLAN_NOTIFICATION_DATA.pData points to an ONEX_AUTH_RESTARTED_DATA structure.
            /// Valid on Windows XP SP2 and later. Notification source is WLAN_NOTIFICATION_SOURCE_ONEX.
            /// </summary>
            OneXNotificationTypeAuthRestarted = 2,
            /// <summary>
            /// Valid on Windows XP SP2 and later. Notification source is WLAN_NOTIFICATION_SOURCE_ONEX.
            /// </summary>
            OneXNotificationTypeEventInvalid = 3,

            /// <summary>
            /// This is a count, not a notification. Valid 802.1X codes are 1 to 3.
            /// </summary>
            OneXNumNotifications = 4
        }

        /// <summary>
        /// Sources combine with |. EAll sets all 16 low bits. The NotificationCode getter compares
        /// the source exactly, so a combined value is not mapped to any enum.
        /// </summary>
        [Flags]
        public enum NativeWifiNotificationSource : int {
            ENone = 0x00000000,
            /// <summary>
            /// Notifications used by the 802.1X authentication module.
            ///</summary>
            EOneX = 0x00000004,
            /// <summary>
            /// Notifications used by the Auto configuration module. Also known as the zero-config service.
            ///</summary>
            EAcm = 0x00000008,
            /// <summary>
            /// Notifications used by the MSM module.
            ///</summary>
            EMsm = 0x00000010,
            /// <summary>
            /// Notifications used by the MSM security module. Included in WLAN_NOTIFICATION_SOURCE_MSM notifications.
            ///</summary>
            ESecurity = 0x00000020,
            /// <summary>
            /// Notifications used by independent hardware vendors (IHVs).
            ///</summary>
            EIhv = 0x00000040,
            /// <summary>
            /// Notifications that are not associated with a module. These notifications come only from the virtual wi-fi service.
            ///</summary>
            EHostNetwork = 0x00000080,
            /// <summary>
            /// Indicates that all notifications should be received.
            ///</summary>
            EAll = 0x0000FFFF
        }

        /// <summary>
        /// EAllUser is zero, so HasFlag(EAllUser) is always true, and an all-user profile is
        /// recognised only by having neither other bit set.
        /// </summary>
        [Flags]
        public enum NativeWifiProfileFlags : int {
            /// <summary>
            /// All user profile.
            ///</summary>
            EAllUser = 0x0,
            /// <summary>
            /// Group policy profile.
            ///</summary>
            EGroupPolicy = 0x1,
            /// <summary>
            /// User profile.
            ///</summary>
            EUser = 0x2
        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public struct NativeWifiProfileInfo {
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
            readonly string profileName;

            readonly NativeWifiProfileFlags profileFlags;
        }

        /// <summary>
        /// This is the 8-byte header of the WlanGetProfileList result. Each NativeWifiProfileInfo
        /// is 512 + 4 = 516 bytes, so item i starts at the pointer + 8 + i * 516.
        /// </summary>
        internal struct NativeWifiProfileInfoListHeader {
            public readonly uint numberOfItems;

            readonly uint index;
        }

        /// <summary>
        /// The implicit values run from 0 to 8 in declaration order, and inserting a member would
        /// shift every later value.
        /// </summary>
        internal enum OneXAuthRestartReason : int {
            OneXRestartReasonPeerInitiated,
            OneXRestartReasonMsmInitiated,
            OneXRestartReasonOneXHeldStateTimeout,
            OneXRestartReasonOneXAuthTimeout,
            OneXRestartReasonOneXConfigurationChanged,
            OneXRestartReasonOneXUserChanged,
            OneXRestartReasonQuarantineStateChanged,
            OneXRestartReasonAltCredsTrial,
            OneXRestartReasonInvalid,
        }

        public enum OneXAuthStatus : int {
            /// <summary>
            /// No authentication has been initialized on this connection.
            /// </summary>
            OneXAuthNotStarted = 0,
            /// <summary>
            /// Authentication is in progress.
            /// </summary>
            OneXAuthInProgress = 1,
            /// <summary>
            /// No authenticator was found.
            /// </summary>
            OneXAuthNoAuthenticatorFound = 2,
            /// <summary>
            /// A success packet was received.
            /// </summary>
            OneXAuthSuccess = 3,
            /// <summary>
            /// 802.1X authentication has reached a failure condition.
            /// </summary>
            OneXAuthFailure = 4,

            /// <summary>
            /// OneXAuthInvalid takes the implicit value 5.
            /// </summary>
            OneXAuthInvalid,
        }

        /// <summary>
        /// The implicit values run 0, 1, 2 in order. OneXResultUpdateData reads this field
        /// directly, so reordering breaks that layout.
        /// </summary>
        internal enum OneXEapBackendMethodSupport : int {
            OneXEapMethodBackendSupportUnknown,
            OneXEapMethodBackendSupported,
            OneXEapMethodBackendUnsupported,
        }

        public enum OneXReason : int {
            /// <summary>
            /// Success.
            /// </summary>
            OneXSuccess = 0x00000000,
            /// <summary>
            /// Authentication is beginning.
            /// </summary>
            OneXStart = 0x00000001,
            /// <summary>
            /// Unable to identify the authenticating user.
            /// </summary>
            OneXUnableToIdentifyUser = 0x00000002,
            /// <summary>
            /// The network does not recognize the identity of the authenticating user.
            /// </summary>
            OneXIdentityNotFound = 0x00000003,
            /// <summary>
            /// User credentials are required, but user interface for the 802.1X authentication is disabled.
            /// </summary>
            OneXUiDisabled = 0x00000004,
            /// <summary>
            /// A failure occurred during the acquisition or processing of user interface data.
            /// </summary>
            OneXUiFailure = 0x00000005,
            /// <summary>
            /// A failure packet was received from the authenticator.
            /// </summary>
            OneXEapFailureReceived = 0x00000006,
            /// <summary>
            /// No response was received from the authenticator through a timeout period.
            /// </summary>
            OneXAuthenticatorNoLongerPresent = 0x00000007,
            /// <summary>
            /// The client did not respond to an identity request.
            /// </summary>
            OneXNoResponseToIdentity = 0x00000008,
            /// <summary>
            /// The 802.1X profile version is not supported by the 802.1X authentication module.
            /// </summary>
            OneXProfileVersionNotSupported = 0x00000009,
            /// <summary>
            /// 802.1X profile length or XML is invalid.
            /// </summary>
            OneXProfileInvalidLength = 0x0000000A,
            /// <summary>
            /// The authentication type specified in the 802.1X profile is not allowed by the administrator.
            /// </summary>
            OneXProfileDisallowedEapType = 0x0000000B,
            /// <summary>
            /// The Extensible Authentication Protocol (EAP) type or 802.1X FLAGS section in 802.1X profile is not valid.
            /// </summary>
            OneXProfileInvalidEapTypeOrFlag = 0x0000000C,
            /// <summary>
            /// The 802.1X FLAGS section in the 802.1X profile is not valid.
            /// </summary>
            OneXProfileInvalidOnexFlags = 0x0000000D,
            /// <summary>
            /// The timer value specified in the 802.1X profile is not valid.
            /// </summary>
            OneXProfileInvalidTimerValue = 0x0000000E,
            /// <summary>
            /// The supplicant mode specified in the 802.1X profile is not valid.
            /// </summary>
            OneXProfileInvalidSupplicantMode = 0x0000000F,
            /// <summary>
            /// The authentication mode specified in the 802.1X profile is not valid.
            /// </summary>
            OneXProfileInvalidAuthMode = 0x00000010,
            /// <summary>
            /// The Extensible Authentication Protocol (EAP) connection properties specified in the wireless profile are not valid.
            /// </summary>
            OneXProfileInvalidEapConnectionProperties = 0x00000011,
            /// <summary>
            /// The user canceled the authentication process.
            /// </summary>
            OneXUiCancelled = 0x00000012,
            /// <summary>
            /// The explicit credentials provided by the user in the 802.1X profile is not valid.
            /// </summary>
            OneXProfileInvalidExplicitCredentials = 0x00000013,
            /// <summary>
            /// The explicit credentials provided by the user have expired.
            /// </summary>
            OneXProfileExpiredExplicitCredentials = 0x00000014,
            /// <summary>
            /// Registry state does not allow the credential provider to show UI.
            /// </summary>
            OneXUiNotPermitted = 0x00000015
        }

        [StructLayout(LayoutKind.Sequential)]
        internal readonly struct OneXResultUpdateData {
            internal readonly OneXStatus OneXStatus;
            internal readonly OneXEapBackendMethodSupport EapBackendMethodSupport;

            /// <summary>
            /// BackendEngaged must stay a 4-byte BOOL so that Blob keeps its native offset.
            /// </summary>
            [MarshalAs(UnmanagedType.Bool)]
            internal readonly bool BackendEngaged;

            internal readonly IntPtr Blob;
        }

        /// <summary>
        /// DwError is a Win32 error code that accompanies DwReason. Zero means no error.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct OneXStatus {
            public OneXAuthStatus OneXAuthStatus;
            public readonly OneXReason DwReason;
            public readonly uint DwError;
        }

        /// <summary>
        /// The numeric order 0, 1, 2 is fixed by the native radio state values and must not be
        /// rearranged.
        /// </summary>
        public enum PhyRadioState : int {
            NotAvailable,
            On,
            Off
        }

        /// <summary>
        /// This is the data returned for the ECurrentConnection opcode. Copy it out of ppData with
        /// Marshal.PtrToStructure before releasing the buffer.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public struct WlanApiConnectionAttributes {
            public NativeWifiInterfaceState wlanState;
            public NativeWifiConnectionMode nativeWifiConnectionMode;

            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
            public string profileName;

            public NativeWifiApiAssociationAttributes nativeWifiApiAssociationAttributes;

            public NativeWifiApiSecurityAttributes nativeWifiApiSecurityAttributes;
        }

        /// <summary>
        /// The backing type is uint because EIhvStart and EIhvEnd exceed int. Values from EIhvStart
        /// to EIhvEnd inclusive are vendor-specific and have no member of their own.
        /// </summary>
        public enum WlanDot11AuthAlgorithm : uint {
            /// <summary>
            /// The standard open system (null authentication).
            /// </summary>
            EIeee80211Open = 1,

            /// <summary>
            /// The standard shared key system (uses WEP to encrypt the challenge/response exchange).
            /// </summary>
            EIeee80211SharedKey = 2,

            /// <summary>
            /// The Wi-Fi Protected Access (WPA) version 1 authentication algorithm that is used in enterprise networking environments. The algorithm is based on the 802.1X and Extensible Authentication Protocol (EAP) standards. This authentication algorithm can be used only when a WPA IHV provider is available.
            /// </summary>
            EWpa = 3,

            /// <summary>
            /// The WPA algorithm that is used in small office or home environments where a RADIUS authentication server is not available. This authentication algorithm can be used only when a WPA IHV provider is available.
            /// </summary>
            EWpaPsk = 4,

            /// <summary>
            /// The authentication algorithm that is used by a WPA-capable wireless network adapter when it is in an ad hoc network. When using this authentication algorithm, the security is set independently from the security settings of the wireless network adapters that are associated with an access point.
            /// </summary>
            EWpaNone = 5,

            /// <summary>
            /// The algorithm that is used for connecting to a robust secure network (RSN). 802.11 RSN uses robust security network association (RSNA) algorithms to provide preauthentication services, key management, and security association management. RSNA uses two algorithms, key management and data privacy (cipher), to secure network communications.  This authentication algorithm can be used only when an IHV provider is available.
            /// </summary>
            ERsna = 6,

            /// <summary>
            /// The WPA version 2 (WPA2) authentication algorithm that is used in a preshared key environment.  This authentication algorithm can be used only when an IHV provider is available.
            /// </summary>
            ERsnaPsk = 7,

            /// <summary>
            /// The Wi-Fi Protected Access 3 (WPA3) authentication algorithm for general adoption. This authentication algorithm can be used only when an IHV provider is available.
            /// </summary>
            EWpa3 = 8,

            /// <summary>
            /// The Wi-Fi Protected Access 3 (WPA3) authentication algorithm for simultaneous authentication of equals (SAE). This authentication algorithm can be used only when an IHV provider is available.
            /// </summary>
            EWpa3Sae = 9,

            /// <summary>
            /// The Wi-Fi Protected Access 3 (WPA3) authentication algorithm for opportunistic wireless encryption. This authentication algorithm can be used only when an IHV provider is available.
            /// </summary>
            EOew = 10,

            /// <summary>
            /// The binary large object (BLOB) for this structure begins at this value.
            /// </summary>
            EIhvStart = 0x80000000,

            /// <summary>
            /// The BLOB for this structure ends at this value.
            /// </summary>
            EIhvEnd = 0xffffffff
        }

        /// <summary>
        /// There is no zero member, so default(WlanDot11BssType) is not a valid BSS type and must
        /// be set before it is passed to a native call.
        /// </summary>
        public enum WlanDot11BssType : int {
            /// <summary>
            /// Infrastructure BSS network.
            /// </summary>
            EInfrastructure = 1,
            /// <summary>
            /// Independent BSS (IBSS) network.
            /// </summary>
            EIndependent,
            /// <summary>
            /// Either infrastructure or independent.
            /// </summary>
            EAny
        }

        /// <summary>
        /// EWpaUseGroup and ERsnUseGroup share 0x100, so the same name caveat applies. The values
        /// are distinct codes, not flags. For example, EWep104 is 5, which is not EWep40 | ECcmp.
        /// </summary>
        public enum WlanDot11CipherAlgorithm : uint {
            /// <summary>
            /// No cipher supported.
            /// </summary>
            ENone = 0x00,

            /// <summary>
            /// The Wired Equivalent Privacy (WEP) stream cipher using a 40-bit key.
            /// </summary>
            EWep40 = 0x01,

            /// <summary>
            /// The temporal key integrity protocol (TKIP) block cipher.
            /// </summary>
            ETkip = 0x02,

            /// <summary>
            /// The counter-mode/CBC-MAC protocol (CCMP) for 802.11 robust security networks (RSN), which is based on the Advanced Encryption Standard (AES) cipher.
            /// </summary>
            ECcmp = 0x04,

            /// <summary>
            /// The WEP cipher using a 104-bit key. 
            /// </summary>
            EWep104 = 0x05,

            /// <summary>
            /// The 802.11 robust management frame protection (RMF) broadcast/multicast integrity protocol (BIP), which is also known as the integrity group addressed traffic protocol (IGTK). This cipher can be used only on IHV providers.
            /// </summary>
            EBip = 0x06,

            /// <summary>
            /// The Galois/Counter Mode Protocol (GCMP). This is one of WPA3 encryption methods. The method used includes Galois Message Authentication Codes (GMAC).
            /// </summary>
            EGcmp = 0x08,

            /// <summary>
            /// The Galois/Counter Mode Protocol (GCMP). This is one of WPA3 encryption methods. The method used includes Galois Message Authentication Codes with 256-bit keys (GMAC). GMAC is described in IEEE P802.11-REVmc Clause 12.7.2.
            /// </summary>
            EGcmp256 = 0x09,

            /// <summary>
            /// The Counter-mode / CBC-MAC Protocol (CCMP). This is one of WPA3 encryption methods. The method used includes Cipher Block Chaining Message Authentication Code Protocol (CBC-MAC).
            /// </summary>
            ECcmp256 = 0x0a,

            /// <summary>
            /// Galois Message Authentication Code 128 (GMAC-128). GMAC-128 is described in IEEE P802.11-REVmc Clause 9.4.2.25.6. This encryption method can be used only when an IHV provider is available.
            /// </summary>
            EBipGmac128 = 0x0b,

            /// <summary>
            /// Galois Message Authentication Code 256 (GMAC-256). This encryption method can be used only when an IHV provider is available.
            /// </summary>
            EBipGmac256 = 0x0c,

            /// <summary>
            /// Cipher-based Message Authentication Code 256 (CMAC-256). This encryption method can be used only when an IHV provider is available.
            /// </summary>
            EBipCmac256 = 0x0d,

            /// <summary>
            /// Use the cipher algorithm suite that is defined for the group. Do not use for adhoc networks.
            /// </summary>
            EWpaUseGroup = 0x100,

            /// <summary>
            /// Specifies that the RSN use the cipher suite for the group (that is, to communicate with both broadcast and unicast messages on this connection). This will be translated to either WEP40 or WEP104.
            /// </summary>
            ERsnUseGroup = 0x100,

            /// <summary>
            /// Use WEP as the cipher algorithm suite. This should be used only for 802.1X-enabled authentication.
            /// </summary>
            EWep = 0x101,

            /// <summary>
            /// The binary large object (BLOB) for this structure begins at this value.
            /// </summary>
            EIhvStart = 0x80000000,

            /// <summary>
            /// The BLOB for this structure ends at this value.
            /// </summary>
            EIhvEnd = 0xffffffff
        }

        /// <summary>
        /// ENetworkMonitor uses the top bit, which is why the backing type is uint. EUnknown is
        /// zero, so HasFlag(EUnknown) is always true.
        /// </summary>
        [Flags]
        public enum WlanDot11OperationMode : uint {
            /// <summary>
            /// Unknown or uninitialized operation mode.
            /// </summary>
            EUnknown = 0x0000,

            /// <summary>
            /// A station: a client that can join one ESS/BSS (infrastructure) or one IBSS/PCC (adhoc) network at a time.
            /// </summary>
            EStation = 0x0001,

            /// <summary>
            /// An access point (AP): a device that provides distributed services to connected stations. Distributed services include security, association management, etc.
            /// </summary>
            EAp = 0x0002,

            /// <summary>
            /// An extensible station: an 802.11 station that can simultaneously join multiple ESS/BSS (infrastructure) or IBSS/PCC (adhoc) networks.
            /// </summary>
            EExtensibleStation = 0x0004,

            /// <summary>
            /// A network monitor: a device that can only sniff 802.11 frames in the air.
            /// </summary>
            ENetworkMonitor = 0x80000000
        }

        /// <summary>
        /// EUnknown and EAny share the value 0. Enum.ToString on 0 may return either name, so
        /// compare by value, not by name.
        /// </summary>
        public enum WlanDot11PhyType : uint {
            /// <summary>
            /// Unknown PHY type
            /// </summary>
            EUnknown = 0,

            /// <summary>
            /// Any PHY type.  Used to specify PHY type in availability and configuration requests.  Not valid for actual Phys.  Equal to dot11_phy_type_unknown
            /// </summary>
            EAny = 0,

            /// <summary>
            /// Frequency-hopping spread-spectrum PHY layer.
            /// </summary>
            EFhss = 1,

            /// <summary>
            /// Direct-sequence spread-spectrum PHY layer.
            /// </summary>
            EDsss = 2,

            /// <summary>
            /// Infrared baseband PHY layer.
            /// </summary>
            EIrBaseband = 3,

            /// <summary>
            /// Orthogonal frequency division multiplexing (OFDM) PHY layer.
            /// </summary>
            EOfdm = 4,

            /// <summary>
            /// High-rate direct-sequence spread spectrum PHY layer.
            /// </summary>
            EHrdsss = 5,

            /// <summary>
            /// An extended rate physical (ERP) PHY layer. ERP is defined in IEEE Standard 802.11g-2003.
            /// </summary>
            EErp = 6,

            EHt = 7,

            /// <summary>
            /// A very high throughput (VHT) PHY layer.
            /// </summary>
            EVht = 8,

            /// <summary>
            /// A directional multi gigabit (DMG) PHY layer. DMG is defined in IEEE Standard 802.11ad-2012.
            /// </summary>
            EDmg = 9,

            /// <summary>
            /// An 802.11ax high Efficiency (HE) PHY layer.
            /// </summary>
            EHe = 10,

            /// <summary>
            /// Extremely High Throughput (EHT) PHY layer.
            /// </summary>
            EEht = 11,

            /// <summary>
            /// Start of IHV Reserved Phy Type range.
            /// </summary>
            EIhvStart = 0x80000000,

            /// <summary>
            /// End of IHV Reserved Phy Type range.
            /// </summary>
            EIhvEnd = 0xffffffff
        }

        /// <summary>
        /// https://msdn.microsoft.com/en-us/library/windows/desktop/ms706794(v=vs.85).aspx
        /// DOT11_SSID
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct WlanDot11Ssid {
            /// <summary>
            /// The Ssid array is always marshaled as 32 bytes. Only the first SsidLength bytes
            /// belong to the name and the rest are undefined. For example, a four-byte name has
            /// SsidLength 4, and bytes 4 to 31 must be ignored. The bytes are not guaranteed to be
            /// valid text in any encoding.
            /// </summary>
            public const int SsidMaxSize = 32;

            /// <summary>
            /// The length of the SSID, in octets.
            /// </summary>
            public uint SsidLength;

            /// <summary>
            /// An SSID value consisting of 0 to 32 octets. The SSID field consists of the SSID element header, which contains the Element ID and Length subfields, and 0 to 32 octets of SSID information.  The SSID element header is defined in Information elements. Octets after octet_length are undefined.  
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = SsidMaxSize)]
            public byte[] Ssid;
        }

        /// <summary>
        /// Three 4-byte fields make this 12 bytes. That is the size to pass as dataSize when
        /// setting ERadioState through WlanSetInterface.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct WlanPhyRadioState {
            public uint dwPhyIndex;

            public PhyRadioState SoftwareRadioState;

            public PhyRadioState HardwareRadioState;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct WlanRadioState {
            public readonly uint dwNumberOfPhys;

            /// <summary>
            /// Only the first PHY entry is marshaled into this array, whatever dwNumberOfPhys says.
            /// Further entries must be read from the native buffer at offset 4 + i * 12, where 12
            /// is the size of WlanPhyRadioState.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 1)]
            public readonly WlanPhyRadioState[] PhyRadioState;
        }
        #endregion ENUMS

        #region EXCEPTIONS

        public class NativeWifiException : Exception {
            readonly NativeWifiApiReasonCode m_ApiReasonCode;

            NativeWifiException(NativeWifiApiReasonCode apiReasonCode) {
                m_ApiReasonCode = apiReasonCode;
            }

            public NativeWifiApiReasonCode ApiReasonCode {
                get { return m_ApiReasonCode; }
            }

            public override string Message {
                get {
                    // Every read of Message calls into wlanapi again. 1024 characters bounds the
                    // text, and any failure yields an empty string rather than an exception, so
                    // reading the message never throws for an unknown code.
                    StringBuilder reasonStringBuffer = new StringBuilder(1024);
                    if (WlanReasonCodeToString(m_ApiReasonCode, reasonStringBuffer.Capacity, reasonStringBuffer, IntPtr.Zero) == 0) {
                        return reasonStringBuffer.ToString();
                    }
                    return string.Empty;
                }
            }
        }

        #endregion EXCEPTIONS
        #endregion NATIVE WIFI DEFINITIONS
    }
    #endregion  P/INVOKE WRAPPER FOR NATIVE WIFI API
}

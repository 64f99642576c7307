/*
 * Defines the connection telemetry value types: status and PHY codes, target-wake-time flag bits
 * and three record layouts. Each later layout repeats the earlier one's fields in the same order
 * and appends more at the end, so the shared prefix has the same layout in all three. Ver2 adds
 * four single bytes and TwtFlags, and Ver3 adds Priority. Fixed-length byte arrays are marshalled
 * inline by value, which keeps each record's size fixed.
 */
using System;
using System.Runtime.InteropServices;

namespace EventViewer.Core.Imp.Parser.WiFi.Events._7021.Data
{
#pragma warning disable CA1028 // Enum Storage should be Int32
#pragma warning disable CA1069 // Enums values should not be duplicated

    /// <summary>
    /// Members are grouped by failure stage; a member without a value counts on from the one
    /// before, so NoBeaconProbeResponse is 31.
    /// </summary>
    enum AssociationStatus : uint
    {
        AssociationStatusSuccess = 0,
        AssociationStatusFailure = 1,
        AssociationStatusUnreachable = 2,
        AssociationStatusRadioOff = 3,
        AssociationStatusPhyDisabled = 4,
        AssociationStatusAborted = 5,
        AssociationStatusCandidateListExhausted = 6,

        //
        // ProbeTxFailure, TimeOut
        //

        AssociationStatusProbeTxFailure = 30,
        AssociationStatusNoBeaconProbeResponse,

        //
        // AuthReject, TimeOut
        //

        AssociationStatusAuthRequestNoAck = 40,
        /// <summary>
        /// This is 41; the next group has no start value and runs on from 42 to 45.
        /// </summary>
        AssociationStatusNoAuthResponse,

        //
        // AuthReject, No Timeout
        //

        AssociationStatusAuthResponseCapabilityMismatch,
        AssociationStatusBadAuthResponse,
        AssociationStatusAuthFailedByPeer,
        AssociationStatusAuthExchangeFailure,

        //
        // AssocReject, TimeOut
        //

        AssociationStatusAssocRequestNoAck = 50,
        /// <summary>
        /// This is 51; the next group runs on from 52 to 55.
        /// </summary>
        AssociationStatusNoAssocResponse,

        //
        // AssocReject, No Timeout
        //

        AssociationStatusAssocResponseCapabilityMismatch,
        AssociationStatusBadAssocResponse,
        AssociationStatusAssocFailedByPeer,
        AssociationStatusAssocExchangeFailure,

        //
        // Deauth
        //

        AssociationStatusDisassociatedByHost = 7,

        //
        // Reasons Associated With Deauths
        //

        AssociationStatusDisassociateByDeviceReset = 60,
        /// <summary>
        /// These follow DeviceReset at 60, so they are 61, 62 and 63.
        /// </summary>
        AssociationStatusDisassociateUnableToMaintain,
        AssociationStatusDisassociateNotVisible,
        AssociationStatusDisassociateNeededReassoc,

        //
        // The peer initiated the disconnection.
        // This is a win8 extension.
        //

        AssociationStatusPeerDeauthenticated = 13,
        AssociationStatusPeerDisassociated = 14,

        //
        // Miscellaneous
        //

        AssociationStatusRoamingBetterApFound = 10,
        AssociationStatusRoamingAssociationLost = 11,
        /// <summary>
        /// The explicit values 7, 10, 11 and 13 to 15 sit between 0 to 6 and the group at 30, and
        /// no two members share a value.
        /// </summary>
        AssociationStatusRoamingLowLinkQuality = 15,

        AssociationStatusReserved0 = 0x01000000,
    }

    /// <summary>
    /// A uint base lets the vendor range from 0x80000000 fit; Unknown and Any share 0, so a value
    /// of 0 cannot tell them apart.
    /// </summary>
    enum Dot11PhyType : uint
    {
        Unknown = 0,    // Unknown OR no adapter
        Any = 0,        // This is only valid when set as a filter
        Fhss = 1,       // Frequency hopping spread spectrum
        Dsss = 2,       // Direct sequence spread spectrum
        IrBaseBand = 3, // Baseband infrared
        Ofdm = 4,       // Orthogonal frequency division multiplexing (11a/802.16/802.11j)
        HrDsss = 5,     // High Rate DSSS (11b)
        Erp = 6,        // Extended Rate PHY (11g)
        Ht = 7,         // 802.11 Annex F - PHY for 11n
        Vht = 8,        // 802.11 Annex G - PHY for 11ac
        /// <summary>
        /// These count on from Vht, so Dmg is 9 and He is 10.
        /// </summary>
        Dmg,            // 802.11 Annex H - PHY for 11ad
        He,             // 802.11 Annex I - PHY for 11ax
        IHV_start = 0x80000000,     // Specifies the start of the range that is reserved for vendor definitions
        IHV_end = 0xffffffff,       // Specifies the end of the range that is reserved for vendor definitions
    }

#pragma warning restore CA1069 // Enums values should not be duplicated
#pragma warning restore CA1028 // Enum Storage should be Int32
}

namespace EventViewer.Core.Imp.Parser.WiFi.Events._7021.Data
{
#pragma warning disable CA1069 // Enums values should not be duplicated
    [Flags]
    enum WifiConnectionTelemetryFieldsTwtFlags: Int32
    {
        IsRequesterSupportsTWT = 1 << 0,
        IsResponderSupportsTWT = 1 << 1,
        /// <summary>
        /// The value 3 is bits 0 and 1 together, so HasFlag for it is true only when both support
        /// flags are set.
        /// </summary>
        IsBroadcastTWTSupported = 3,
        IsFlexibleTWTScheduleSupported = 1 << 2,
        /// <summary>
        /// A single bit, 0x10000000, not a mask over the unused bits.
        /// </summary>
        UndefinedBits = 1 << 28
    }

#pragma warning restore CA1069 // Enums values should not be duplicated

    /// <summary>
    /// Layout is sequential by default: fields are marshalled in declaration order with natural
    /// alignment, and each enum field takes four bytes through its uint base.
    /// </summary>
    struct WifiConnectionTelemetryVer1
    {
        internal AssociationStatus ConnetionStatus;
        internal Dot11PhyType ApPhyType;
        internal uint ExpectedRates;
        internal MacAddress PeerMacAddress;
        /// <summary>
        /// Inline array of exactly 32 bytes, read whole whatever text it holds.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
        internal byte[] Ssid;
        internal uint TimeSinceConnectionRequestArrived;
        internal uint TimeFromLastWake;
        internal uint AssociationAttemptsCounter;
        internal uint InterferingApCount;
        internal uint TotalVisibleApCount;
        internal uint ApMaxChannelWidth;
        /// <summary>
        /// These three are inline arrays of 8 bytes each.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
        internal byte[] ApManufacturer;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
        internal byte[] ApModelName;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
        internal byte[] ApModelNum;
        internal byte OneXEnabled;
        internal byte RoamStatusIfExists;
        internal byte HotSpot20IePresent;
        internal byte IsNoneBroadcast;
        internal byte ChannelNumber;
        internal byte AuthAlgo;
        internal byte CipherAlgo;
        /// <summary>
        /// Signed, so a raw byte of 0xC4 reads as -60.
        /// </summary>
        internal sbyte Rssi;
        internal ushort StationCount;
        internal ushort ChannelUtilization;
        internal uint Mcc;
    }

    /// <summary>
    /// Has the same fields as Ver1 through Mcc, so reading Ver2 bytes as Ver1 gives the same values
    /// for that prefix.
    /// </summary>
    struct WifiConnectionTelemetryVer2
    {
        internal AssociationStatus ConnetionStatus;
        internal Dot11PhyType ApPhyType;
        internal uint ExpectedRates;
        internal MacAddress PeerMacAddress;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
        internal byte[] Ssid;
        internal uint TimeSinceConnectionRequestArrived;
        internal uint TimeFromLastWake;
        internal uint AssociationAttemptsCounter;
        internal uint InterferingApCount;
        internal uint TotalVisibleApCount;
        internal uint ApMaxChannelWidth;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
        internal byte[] ApManufacturer;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
        internal byte[] ApModelName;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
        internal byte[] ApModelNum;
        internal byte OneXEnabled;
        internal byte RoamStatusIfExists;
        internal byte HotSpot20IePresent;
        internal byte IsNoneBroadcast;
        internal byte ChannelNumber;
        internal byte AuthAlgo;
        internal byte CipherAlgo;
        internal sbyte Rssi;
        internal ushort StationCount;
        internal ushort ChannelUtilization;
        internal uint Mcc;
        internal byte Mcs;
        internal byte GuardInterval;
        internal byte Nss;
        internal byte MatualChannelWidth;
        /// <summary>
        /// Comes after the four-byte Mcc and four single bytes, so it starts four-aligned with no
        /// padding before it.
        /// </summary>
        internal WifiConnectionTelemetryFieldsTwtFlags TwtFlags;
    }

    /// <summary>
    /// Ver2 with a trailing uint Priority, so all of Ver2's fields keep their offsets.
    /// </summary>
    struct WifiConnectionTelemetryVer3
    {
        internal AssociationStatus ConnetionStatus;
        internal Dot11PhyType ApPhyType;
        internal uint ExpectedRates;
        internal MacAddress PeerMacAddress;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
        internal byte[] Ssid;
        internal uint TimeSinceConnectionRequestArrived;
        internal uint TimeFromLastWake;
        internal uint AssociationAttemptsCounter;
        internal uint InterferingApCount;
        internal uint TotalVisibleApCount;
        internal uint ApMaxChannelWidth;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
        internal byte[] ApManufacturer;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
        internal byte[] ApModelName;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
        internal byte[] ApModelNum;
        internal byte OneXEnabled;
        internal byte RoamStatusIfExists;
        internal byte HotSpot20IePresent;
        internal byte IsNoneBroadcast;
        internal byte ChannelNumber;
        internal byte AuthAlgo;
        internal byte CipherAlgo;
        internal sbyte Rssi;
        internal ushort StationCount;
        internal ushort ChannelUtilization;
        internal uint Mcc;
        internal byte Mcs;
        internal byte GuardInterval;
        internal byte Nss;
        internal byte MatualChannelWidth;
        internal WifiConnectionTelemetryFieldsTwtFlags TwtFlags;
        internal uint Priority;
    }
}

/*
 * Describes a wireless client and its network interfaces using types from PInvokeWlanWrapper. The
 * client lists interfaces, exchanges raw control buffers and maps reason codes to text. Each
 * interface exposes its state, scanning, network and BSS lists, connecting, profiles, radio state,
 * and notification events with their handler delegates.
 */
using System;
using WiFi.Core.Api.Oids.Sender.Imp;
using static WiFi.Core.Api.Oids.Sender.Imp.PInvokeWlanWrapper;

namespace WiFi.Core.Api.Oids.Sender
{
   /// <summary>
   /// Disposable, so whoever holds a client releases it when finished.
   /// </summary>
   public interface IWlanClient : IDisposable
    {
        IWlanInterface[] Interfaces { get; }
        /// <summary>
        /// bufferToSend and bufferSize describe the request, and outBuffer and outBufferSize give
        /// space for the reply. actualOutSize and result are passed by reference, so the call can
        /// report the reply size and an outcome through them.
        /// </summary>
        void WlanIhvControl(Guid clientsGuid, ref byte[] bufferToSend, Int32 bufferSize, ref byte[] outBuffer, int outBufferSize, ref int actualOutSize, ref int result);
        string GetStringForReasonCode(PInvokeWlanWrapper.NativeWifiApiReasonCode apiReasonCode);
        /// <summary>
        /// Takes a callback that receives OneXStatus values.
        /// </summary>
        void RegisterForOneXStatusChanged(Action<OneXStatus> action);

        /// <summary>
        /// A per-adapter view; Interfaces returns an array of these.
        /// </summary>
        interface IWlanInterface
        {
            bool Autoconfiguration { get; set; }
            PInvokeWlanWrapper.WlanDot11BssType BssTypeOfWlanDot11 { get; set; }
            PInvokeWlanWrapper.NativeWifiInterfaceState InterfaceState { get; }
            int ChannelNumber { get; }
            int Rssi { get; }
            PInvokeWlanWrapper.WlanDot11OperationMode CurrentOperationMode { get; }
            PInvokeWlanWrapper.WlanApiConnectionAttributes CurrentConnectionApi { get; }

            /// <summary>
            /// Each event uses one of the delegate types declared at the end of this interface. All
            /// three delegates take notification data, and two of them also take connection data or
            /// a reason code.
            /// </summary>
            event WrapWlanNotificationEventHandler WlanNotificationHandler;
            event WlanConnectionNotificationEventHandlerWrap WlanConnectionNotificationHandler;
            event WlanReasonNotificationEventHandlerWrap WlanReasonNotificationHandler;
            void ScanNetwork();
            PInvokeWlanWrapper.NativeWifiApiAvailableNetwork[] GetAccessibleNetworkList(PInvokeWlanWrapper.NativeWifiGetAvailableNetworkFlags netFlags);
            /// <summary>
            /// The parameterless overload takes no filter arguments, while the other narrows by
            /// SSID, BSS type and whether security is enabled.
            /// </summary>
            PInvokeWlanWrapper.NativeWifiBssEntry[] GetAvailableNetworksBssList();
            PInvokeWlanWrapper.NativeWifiBssEntry[] GetAvailableNetworksBssList(PInvokeWlanWrapper.WlanDot11Ssid wlanDot11Ssid, PInvokeWlanWrapper.WlanDot11BssType wlanDot11BssType, bool isSecurityEnabled);
            /// <summary>
            /// The Connect overloads pick a network by profile name or by SSID with flags;
            /// ConnectSynchronously also takes a timeout and returns a bool.
            /// </summary>
            void Connect(PInvokeWlanWrapper.NativeWifiConnectionMode connectionMode, PInvokeWlanWrapper.WlanDot11BssType bssType, string profile);
            bool ConnectSynchronously(NativeWifiConnectionMode connectionMode, WlanDot11BssType bssType, string connectionProfile, int connectTimeout);
            void Connect(PInvokeWlanWrapper.NativeWifiConnectionMode connectionMode, PInvokeWlanWrapper.WlanDot11BssType bssType, PInvokeWlanWrapper.WlanDot11Ssid ssid, PInvokeWlanWrapper.NativeWifiConnectionFlags connectionFlags);
            void Disconnect();
            void DeleteProfile(string profileName);
            /// <summary>
            /// Takes profile XML, flags and an overwrite switch, and returns a reason code.
            /// </summary>
            PInvokeWlanWrapper.NativeWifiApiReasonCode SetConnectionProfile(PInvokeWlanWrapper.NativeWifiProfileFlags connectionFlags, string profileXml, bool isOverwrite);
            string GetConnectionProfileXml(string conProfileName);
            PInvokeWlanWrapper.NativeWifiProfileInfo[] GetProfilesInfo();
            /// <summary>
            /// OnWlanConnection, OnWlanReason and OnWlanNotification take the same arguments as the
            /// three delegate types, one for each.
            /// </summary>
            void OnWlanConnection(PInvokeWlanWrapper.NativeWifiNotificationData dataNotify,
                PInvokeWlanWrapper.NativeWifiConnectionNotificationData connectionNotificationData);
            void OnWlanReason(PInvokeWlanWrapper.NativeWifiNotificationData dataNotify,
                PInvokeWlanWrapper.NativeWifiApiReasonCode apiReasonCode);

            PInvokeWlanWrapper.WlanPhyRadioState GetWlanRadioState();
            void SetWlanRadioState(PInvokeWlanWrapper.PhyRadioState state);
            void OnWlanNotification(PInvokeWlanWrapper.NativeWifiNotificationData dataNotification);
            /// <summary>
            /// Identifies the adapter by a GUID and a text description.
            /// </summary>
            Guid InterfaceGuid { get; }
            string InterfaceDescription { get; }

            delegate void WrapWlanNotificationEventHandler(PInvokeWlanWrapper.NativeWifiNotificationData notifyData);
            delegate void WlanConnectionNotificationEventHandlerWrap(PInvokeWlanWrapper.NativeWifiNotificationData notifyData, PInvokeWlanWrapper.NativeWifiConnectionNotificationData connNotifyData);
            delegate void WlanReasonNotificationEventHandlerWrap(PInvokeWlanWrapper.NativeWifiNotificationData notifyData, PInvokeWlanWrapper.NativeWifiApiReasonCode apiReasonCode);
        }
    }
}

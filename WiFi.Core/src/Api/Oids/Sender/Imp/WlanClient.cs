/*
 * Wraps the native Wi-Fi client API reached through PInvokeWlanWrapper. WlanClient opens a client
 * handle, can register one callback for all notification sources, enumerates adapters through
 * Interfaces and caches one WlanInterface per interface GUID. Each WlanInterface makes its
 * queries, sets, scans, connects and profile calls with the parent's client handle and its own
 * GUID, copying every native result into managed values before the native buffer is freed. Native
 * notifications enter OnWlanNotification, are decoded by source and code, and go to the cached
 * WlanInterface whose GUID matches; that wrapper raises its events and signals the wait handles
 * used by ConnectSynchronously and Disconnect. Routing reaches only interfaces already returned
 * once by Interfaces, because that getter is the only writer of the cache, while OneX result
 * updates go to actions added through RegisterForOneXStatusChanged.
 */
using Logger.Core.Log;
using Types.Extensions;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net.NetworkInformation;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using static WiFi.Core.Api.Oids.Sender.Imp.PInvokeWlanWrapper;

namespace WiFi.Core.Api.Oids.Sender.Imp
{
    /// <summary>
    /// Owns the native client handle and, when notifications are registered, the GC handle that
    /// keeps the callback delegate alive; Dispose releases both, and the finalizer does so if
    /// Dispose was never called. Every WlanInterface borrows this handle, so interface calls made
    /// after Dispose pass IntPtr.Zero to the native API.
    /// </summary>
    public class WlanClient : IWlanClient, IDisposable
    {
        #region Public Classes

        /// <summary>
        /// Represents one adapter seen through the parent client. It holds a copy of the interface
        /// info from the enumeration that created it and is reused by later enumerations of the
        /// same GUID, so event subscriptions survive repeated reads of Interfaces.
        /// </summary>
        public class WlanInterface : IWlanClient.IWlanInterface
        {
            #region Private Structs

            private struct WlanConnectionNotificationEventData
            {
                public NativeWifiNotificationData NotifyData;
                public NativeWifiConnectionNotificationData ConnNotifyData;
            }

            private struct WlanReasonNotificationData
            {
                public NativeWifiNotificationData NotifyData;
                public NativeWifiApiReasonCode ApiReasonCode;
            }

            #endregion  // Private Structs

            #region Public Events

            /// <summary>
            /// Occurs when [all wrap wifi notification handler].
            /// </summary>
            public event IWlanClient.IWlanInterface.WrapWlanNotificationEventHandler WlanNotificationHandler;
            /// <summary>
            /// Occurs when [all wlan connection notification handler].
            /// </summary>
            public event IWlanClient.IWlanInterface.WlanConnectionNotificationEventHandlerWrap WlanConnectionNotificationHandler;
            /// <summary>
            /// Occurs when [all wlan reason notification handler].
            /// </summary>
            public event IWlanClient.IWlanInterface.WlanReasonNotificationEventHandlerWrap WlanReasonNotificationHandler;
            
            #endregion  // Public Events

            #region Private Fields

            /// <summary>
            /// Copy of the native interface record. Only its GUID and description are read, and the
            /// GUID selects the adapter in every native call below.
            /// </summary>
            private readonly NativeWifiInterfaceInfo m_Info;
            /// <summary>
            /// Set when an ACM connection-complete notification arrives for this interface. As an
            /// AutoResetEvent it releases one waiting ConnectSynchronously call and then clears
            /// itself.
            /// </summary>
            private readonly AutoResetEvent m_connectEvent = new AutoResetEvent(false);
            /// <summary>
            /// Set by OnWlanConnection when the notification code equals the ACM disconnected
            /// value, and waited on by Disconnect.
            /// </summary>
            private readonly AutoResetEvent m_disconnectEvent = new AutoResetEvent(false);
            #endregion  // Private fields

            #region Constructor

            /// <summary>
            /// Only the enclosing client's Interfaces getter creates instances, passing itself, so
            /// Client is set for the wrapper's whole life.
            /// </summary>
            internal WlanInterface(WlanClient client, NativeWifiInterfaceInfo info)
            {
                Client = client;
                m_Info = info;
            }
            #endregion  // Constructor

            #region Helpers

            /// <summary>
            /// Writes a 32-bit value for an interface opcode. The value is placed in 4 bytes of
            /// unmanaged memory, and the pointer and size go to WlanSetInterface. The buffer is
            /// freed in finally whether the call succeeds or ThrowIfError throws.
            /// </summary>
            private void SetTheInterfaceInt(NativeWifiInterfaceOpcode opCode, int valueToSet)
            {
                var valuePtr = Marshal.AllocHGlobal(sizeof(int));
                Marshal.WriteInt32(valuePtr, valueToSet);
                try
                {
                    ThrowIfError(PInvokeWlanWrapper.WlanSetInterface(Client.m_ClientHandle,
                                                        m_Info.interfaceGuid, opCode,
                                                        sizeof(int), valuePtr, IntPtr.Zero));
                }
                finally
                {
                    Marshal.FreeHGlobal(valuePtr);
                }
            }

            /// <summary>
            /// Reads a 32-bit interface setting. The native call allocates the result buffer, and
            /// only its first 4 bytes are read; the reported dataSize and value type are ignored.
            /// This fits opcodes whose payload is a single integer. The buffer goes back through
            /// WlanFreeMemory after the value has been read.
            /// </summary>
            private int GetTheInterfaceInt(NativeWifiInterfaceOpcode opCode)
            {
                int dataSize;
                IntPtr retData;
                NativeWifiApiOpcodeValueType wlanOpcodeValueType;
                ThrowIfError(PInvokeWlanWrapper.WlanQueryInterface(Client.m_ClientHandle,
                                                      m_Info.interfaceGuid,
                                                      opCode, IntPtr.Zero, out dataSize,
                                                      out retData, out wlanOpcodeValueType));
                try
                {
                    return Marshal.ReadInt32(retData);
                }
                finally
                {
                    PInvokeWlanWrapper.WlanFreeMemory(retData);
                }
            }

            #endregion  // Helpers

            #region Public Properties

            /// <summary>
            /// Autoconfigurations the specified is enabled.
            /// </summary>
            /// <value>
            /// Is to enabled autoconfigure.
            /// </value>
            public bool Autoconfiguration
            {
                // Any nonzero value counts as enabled, and the setter writes exactly 1 or 0.
                get => GetTheInterfaceInt(NativeWifiInterfaceOpcode.EAutoconfEnabled) != 0;
                set => SetTheInterfaceInt(NativeWifiInterfaceOpcode.EAutoconfEnabled,
                                                 value == true ? 1 : 0);
            }

            /// <summary>
            /// Bsses the type    .
            /// </summary>
            /// <value>
            /// The type of the bss for each network.
            /// </value>
            public WlanDot11BssType BssTypeOfWlanDot11
            {
                // The enum is cast straight to and from its int value, so the native number passes
                // through unchanged in both directions.
                get => (WlanDot11BssType)GetTheInterfaceInt(NativeWifiInterfaceOpcode.EBssType);
                set => SetTheInterfaceInt(NativeWifiInterfaceOpcode.EBssType, (int)value);
            }

            /// <summary>
            /// Gets the state of the interface.
            /// </summary>
            /// <value>
            /// The state of the interface.
            /// </value>
            public NativeWifiInterfaceState InterfaceState =>
                (NativeWifiInterfaceState)GetTheInterfaceInt(NativeWifiInterfaceOpcode.EInterfaceState);

            /// <summary>
            /// Gets the channel number.
            /// </summary>
            /// <value>
            /// The channel number.
            /// </value>
            public int ChannelNumber =>
                GetTheInterfaceInt(NativeWifiInterfaceOpcode.EChannelNumber);

            /// <summary>
            /// Gets the RSSI.
            /// </summary>
            /// <value>
            /// The RSSI.
            /// </value>
            public int Rssi =>
                GetTheInterfaceInt(NativeWifiInterfaceOpcode.ERssi);

            /// <summary>
            /// Gets the current operation mode.
            /// </summary>
            /// <value>
            /// The current operation mode.
            /// </value>
            public WlanDot11OperationMode CurrentOperationMode =>
                (WlanDot11OperationMode)(uint)GetTheInterfaceInt(NativeWifiInterfaceOpcode.ECurrentOperationMode);

            /// <summary>
            /// Currents the connection api.
            /// </summary>
            /// <value>
            /// The current connection api.
            /// </value>
            public WlanApiConnectionAttributes CurrentConnectionApi
            {
                // Queries the current-connection opcode and copies the returned native structure
                // into a managed WlanApiConnectionAttributes. Because the value is a copy, it
                // stays valid after the native buffer is freed in finally.
                get
                {
                    int dataSize;
                    IntPtr retD;
                    NativeWifiApiOpcodeValueType wlanOpcodeValueType;
                    ThrowIfError(PInvokeWlanWrapper.WlanQueryInterface(Client.m_ClientHandle,
                                                                       m_Info.interfaceGuid,
                                                                       NativeWifiInterfaceOpcode.ECurrentConnection,
                                                                       IntPtr.Zero, out dataSize,
                                                                       out retD,
                                                                       out wlanOpcodeValueType));
                    try
                    {
                        return (WlanApiConnectionAttributes)Marshal.PtrToStructure(retD,
                                                                                      typeof(
                                                                                          WlanApiConnectionAttributes)
                                                                                 );
                    }
                    finally
                    {
                        PInvokeWlanWrapper.WlanFreeMemory(retD);
                    }
                }
            }

            #endregion  // Public Properties

            #region Public Methods

            /// <summary>
            /// Scans the network.
            /// </summary>
            /// <exception cref="Win32Exception"></exception>
            public void ScanNetwork() =>
                ThrowIfError(
                                PInvokeWlanWrapper.WlanScan(Client.m_ClientHandle,
                                                            m_Info.interfaceGuid,
                                                            IntPtr.Zero, IntPtr.Zero,
                                                            IntPtr.Zero)
                            );

            /// <summary>
            /// Converts a native available-network list into an array. The native layout is one
            /// header followed by NumberOfItems entries packed back to back. With a header of H
            /// bytes and entries of E bytes, entry i starts at base + H + i*E, so entry 2 sits at
            /// base + H + 2E. Each entry is copied out with PtrToStructure, so the array does not
            /// refer to the native buffer and the caller may free that buffer afterwards.
            /// </summary>
            private NativeWifiApiAvailableNetwork[] ConvertAvailableNetworkListPointer(
                IntPtr availableNetworkListPtr)
            {
                var header =
                    (NativeWifiAvailableNetworkListHeader)Marshal.PtrToStructure(
                                                                                    availableNetworkListPtr
                                                                                  , typeof(
                                                                                               NativeWifiAvailableNetworkListHeader)
                                                                                );

                // The address arithmetic uses a 64-bit integer so that pointers in a 64-bit
                // process are not truncated.
                var dataPtr = availableNetworkListPtr.ToInt64() +
                              Marshal.SizeOf(
                                                typeof(NativeWifiAvailableNetworkListHeader)
                                             );

                // A NumberOfItems of zero gives an empty array, and the loop then never reads past
                // the header.
                var availNetworkList =
                    new NativeWifiApiAvailableNetwork[header.NumberOfItems];
                for (var i = 0; i < header.NumberOfItems; i++)
                {
                    availNetworkList[i] =
                        (NativeWifiApiAvailableNetwork)Marshal.PtrToStructure(
                                                                                 new IntPtr(
                                                                                     dataPtr)
                                                                                 , typeof(
                                                                                              NativeWifiApiAvailableNetwork)
                                                                               );

                    // Advances by the marshaled size of one entry. That size has to match the
                    // native entry size for later entries to line up.
                    dataPtr += Marshal.SizeOf(typeof(NativeWifiApiAvailableNetwork));
                }

                return availNetworkList;
            }

            /// <summary>
            /// Gets the accessible network list.
            /// </summary>
            /// <param name="netFlags">The net flags.</param>
            /// <returns></returns>
            /// <exception cref="Win32Exception"></exception>
            public NativeWifiApiAvailableNetwork[] GetAccessibleNetworkList(
                NativeWifiGetAvailableNetworkFlags netFlags)
            {
                // The flags go unchanged to WlanGetAvailableNetworkList. The native list it
                // allocates is converted and then freed in finally, even when the conversion
                // throws.
                IntPtr availableNetworkListPtr;
                ThrowIfError(
                                PInvokeWlanWrapper.WlanGetAvailableNetworkList(
                                                                                 Client.m_ClientHandle
                                                                                 ,
                                                                                 m_Info.interfaceGuid
                                                                                 , netFlags
                                                                                 , IntPtr.Zero
                                                                                 ,
                                                                                 out availableNetworkListPtr
                                                                               )
                            );
                try
                {
                    return ConvertAvailableNetworkListPointer(availableNetworkListPtr);
                }
                finally
                {
                    PInvokeWlanWrapper.WlanFreeMemory(availableNetworkListPtr);
                }
            }

            /// <summary>
            /// Walks a BSS list with the same header-then-entries layout as
            /// ConvertAvailableNetworkListPointer. With three entries of S bytes after a header of
            /// H bytes, it reads at base+H, base+H+S and base+H+2S. It is static because it uses no
            /// instance state.
            /// </summary>
            private static NativeWifiBssEntry[] ConvertBssListPointer(IntPtr bssListPointer)
            {
                var header = (NativeWifiBssListHeader)Marshal.PtrToStructure(
                                 bssListPointer, typeof(NativeWifiBssListHeader)
                                );

                var dataPtr = bssListPointer.ToInt64() +
                              Marshal.SizeOf(typeof(NativeWifiBssListHeader));

                var bssList = new NativeWifiBssEntry[header.numberOfItems];
                for (var i = 0; i < header.numberOfItems; i++)
                {
                    bssList[i] =
                        (NativeWifiBssEntry)Marshal.PtrToStructure(new IntPtr(dataPtr),
                                                                             typeof(
                                                                                 NativeWifiBssEntry)
                                                                         );

                    dataPtr += Marshal.SizeOf(typeof(NativeWifiBssEntry));
                }

                return bssList;
            }

            /// <summary>
            /// Gets the bss list of all the available networks.
            /// </summary>
            /// <returns></returns>
            /// <exception cref="Win32Exception"></exception>
            public NativeWifiBssEntry[] GetAvailableNetworksBssList()
            {
                // Passes no SSID pointer and BSS type EAny, so the query is not narrowed to one
                // SSID or one BSS type.
                IntPtr bssListPointer;
                ThrowIfError(PInvokeWlanWrapper.WlanGetNetworkBssList(Client.m_ClientHandle
                                                                      , m_Info
                                                                           .interfaceGuid
                                                                      , IntPtr.Zero
                                                                      ,
                                                                        WlanDot11BssType
                                                                            .EAny
                                                                      , false
                                                                      , IntPtr.Zero
                                                                      ,
                                                                      out bssListPointer
                                                                     )
                            );
                try
                {
                    return ConvertBssListPointer(bssListPointer);
                }
                finally
                {
                    PInvokeWlanWrapper.WlanFreeMemory(bssListPointer);
                }
            }

            /// <summary>
            /// Gets the available networks bss list.
            /// </summary>
            /// <param name="wlanDot11Ssid">SSID.</param>
            /// <param name="wlanDot11BssType">Type of the bss.</param>
            /// <param name="isSecurityEnabled">if set to <c>true</c> [is security enabled].</param>
            /// <returns></returns>
            /// <exception cref="Win32Exception"></exception>
            public NativeWifiBssEntry[] GetAvailableNetworksBssList(
                WlanDot11Ssid wlanDot11Ssid, WlanDot11BssType wlanDot11BssType, bool isSecurityEnabled)
            {
                // The SSID struct is marshaled into unmanaged memory because the native call takes
                // a pointer. The inner finally frees the returned list, and the outer finally then
                // frees the SSID buffer, so both are released on every exit path, including an
                // exception from ThrowIfError.
                var ssidPtr =
                    Marshal.AllocHGlobal(Marshal.SizeOf(wlanDot11Ssid));
                Marshal.StructureToPtr(wlanDot11Ssid, ssidPtr, false);

                try
                {
                    IntPtr bssPtr;
                    // Here the caller's SSID, BSS type and security flag narrow the returned
                    // entries.
                    ThrowIfError(PInvokeWlanWrapper.WlanGetNetworkBssList(Client.m_ClientHandle,
                                                            m_Info.interfaceGuid,
                                                            ssidPtr, wlanDot11BssType,
                                                            isSecurityEnabled,
                                                            IntPtr.Zero, out bssPtr));
                    try
                    {
                        return ConvertBssListPointer(bssPtr);
                    }
                    finally
                    {
                        PInvokeWlanWrapper.WlanFreeMemory(bssPtr);
                    }
                }
                finally
                {
                    Marshal.FreeHGlobal(ssidPtr);
                }
            }

            /// <summary>
            /// Connects the specified connection parameters.
            /// </summary>
            /// <param name="connectionParameters">The connection parameters.</param>
            /// <exception cref="Win32Exception"></exception>
            private void Connect(NativeWifiConnectionParameters connectionParameters) =>
                ThrowIfError(PInvokeWlanWrapper.WlanConnect(Client.m_ClientHandle,
                                                            m_Info.interfaceGuid,
                                                            ref connectionParameters,
                                                            IntPtr.Zero));

            /// <summary>
            /// Connects the specified connection mode.
            /// </summary>
            /// <param name="connectionMode">The connection mode.</param>
            /// <param name="bssType">Type of the bss.</param>
            /// <param name="profile">The connection profile.</param>
            public void Connect(NativeWifiConnectionMode connectionMode,
                                WlanDot11BssType bssType, string profile)
            {
                // Builds a profile-based connection: the profile name goes in the parameters, no
                // SSID pointer is set, and flags are zero.
                var connectionParameters =
                    new NativeWifiConnectionParameters
                    {
                        WlanWifiConnectionMode = connectionMode,
                        profile = profile,
                        WlanDot11BssType = bssType,
                        flags = 0
                    };

                // Every public Connect overload ends in the private overload, which passes the
                // parameters by reference to WlanConnect. That call does not wait for the link;
                // completion is reported through notifications, which is what ConnectSynchronously
                // waits on.
                Connect(connectionParameters);
            }

            /// <summary>
            /// Connects the synchronously.
            /// </summary>
            /// <param name="connectionMode">The connection mode.</param>
            /// <param name="bssType">Type of the bss.</param>
            /// <param name="connectionProfile">The connection profile.</param>
            /// <param name="connectTimeout">The connect timeout.</param>
            /// <returns>
            /// false, connecting timeout
            /// true, connected
            /// </returns>
            public bool ConnectSynchronously(NativeWifiConnectionMode connectionMode, WlanDot11BssType bssType, string connectionProfile,
                                             int connectTimeout)
            {
                // Sends the request first and then waits up to connectTimeout milliseconds for
                // m_connectEvent, which OnWlanConnection sets on an ACM connection-complete
                // notification. A true result means that notification arrived in time; the reason
                // code it carries is not checked here. A timeout returns false and does not cancel
                // the attempt. Notifications reach this wrapper only when the client was created
                // with registerNotifications true and this instance came from Interfaces.
                Connect(connectionMode, bssType, connectionProfile);
                m_connectEvent.Reset();
                return m_connectEvent.WaitOne(connectTimeout, false);
            }

            /// <summary>
            /// Connects the specified connection mode.
            /// </summary>
            /// <param name="connectionMode">The connection mode.</param>
            /// <param name="bssType">Type of the bss.</param>
            /// <param name="ssid">SSID.</param>
            /// <param name="connectionFlags">The connection flags.</param>
            public void Connect(NativeWifiConnectionMode connectionMode,
                                WlanDot11BssType bssType, WlanDot11Ssid ssid,
                                NativeWifiConnectionFlags connectionFlags)
            {
                // Builds an SSID-based connection. The SSID is copied into unmanaged memory
                // because the parameter struct carries it as a pointer, and that memory is
                // destroyed and freed after the private Connect returns.
                var connectionParameters =
                    new NativeWifiConnectionParameters
                    {
                        WlanWifiConnectionMode = connectionMode,
                        dot11SsidPtr =
                            Marshal.AllocHGlobal(Marshal.SizeOf(ssid))
                    };

                Marshal.StructureToPtr(ssid, connectionParameters.dot11SsidPtr, false);

                connectionParameters.WlanDot11BssType = bssType;
                connectionParameters.flags = connectionFlags;

                Connect(connectionParameters);

                // DestroyStructure releases anything the marshaler allocated for the SSID's fields
                // before the block itself is freed.
                Marshal.DestroyStructure(connectionParameters.dot11SsidPtr, ssid.GetType());
                Marshal.FreeHGlobal(connectionParameters.dot11SsidPtr);
            }


            /// <summary>
            /// Disconnects the network.
            /// </summary>
            /// <exception cref="Win32Exception"></exception>
            public void Disconnect()
            {
                // The event is cleared before the request, so a signal left over from an earlier
                // disconnect does not end the wait below at once.
                m_disconnectEvent.Reset();
                ThrowIfError(
                                PInvokeWlanWrapper.WlanDisconnect(Client.m_ClientHandle,
                                                                  m_Info
                                                                     .interfaceGuid,
                                                                  IntPtr.Zero)
                            );
                // Waits at most 30 seconds for the disconnected notification. The wait result is
                // discarded, so the method also returns normally after a timeout.
                m_disconnectEvent.WaitOne(TimeSpan.FromSeconds(30));
            }

            /// <summary>
            /// Deletes the connection profile.
            /// </summary>
            /// <param name="profileName">Name of the conprofile.</param>
            /// <exception cref="Win32Exception"></exception>
            public void DeleteProfile(string profileName) =>
                ThrowIfError(PInvokeWlanWrapper.WlanDeleteProfile(Client.m_ClientHandle,
                                                                 m_Info.interfaceGuid,
                                                                 profileName, IntPtr.Zero));

            /// <summary>
            /// Sets the connection profile.
            /// </summary>
            /// <param name="connectionFlags">The connection flags.</param>
            /// <param name="profileXml">The profile XML.</param>
            /// <param name="isOverwrite">if set to <c>true</c> [is overwrite].</param>
            /// <returns></returns>
            /// <exception cref="Win32Exception"></exception>
            public NativeWifiApiReasonCode SetConnectionProfile(NativeWifiProfileFlags connectionFlags,
                                                             string profileXml,
                                                             bool isOverwrite)
            {
                // Passes null for the native all-user profile security argument. The reason code
                // is returned to the caller, but only when ThrowIfError does not throw.
                NativeWifiApiReasonCode failureReasonCode;
                ThrowIfError(PInvokeWlanWrapper.WlanSetProfile(Client.m_ClientHandle,
                                                 m_Info.interfaceGuid, connectionFlags,
                                                 profileXml, null,
                                                 isOverwrite, IntPtr.Zero,
                                                 out failureReasonCode));

                return failureReasonCode;
            }

            /// <summary>
            /// Gets the connection profile XML.
            /// </summary>
            /// <param name="conProfileName">Name of the conprofile.</param>
            /// <returns></returns>
            /// <exception cref="Win32Exception"></exception>
            public string GetConnectionProfileXml(string conProfileName)
            {
                // Reads the profile XML as a UTF-16 string from the buffer the native call
                // allocates, then frees that buffer. The returned profile flags and access mask
                // are discarded.
                IntPtr profileXmlPtr;
                NativeWifiProfileFlags wlanProfFlags;
                NativeWifiAccess wlanAccess;
                ThrowIfError(
                                PInvokeWlanWrapper.WlanGetProfile(Client.m_ClientHandle,
                                                                  m_Info
                                                                     .interfaceGuid,
                                                                  conProfileName,
                                                                  IntPtr.Zero,
                                                                  out profileXmlPtr,
                                                                  out wlanProfFlags,
                                                                  out wlanAccess)
                            );
                try
                {
                    return Marshal.PtrToStringUni(profileXmlPtr);
                }
                finally
                {
                    PInvokeWlanWrapper.WlanFreeMemory(profileXmlPtr);
                }
            }

            /// <summary>
            /// Gets the profiles info.
            /// </summary>
            /// <returns></returns>
            /// <exception cref="Win32Exception"></exception>
            public NativeWifiProfileInfo[] GetProfilesInfo()
            {
                // Uses the same header-then-entries layout as the network lists, taking the header
                // size from the marshaled header instance. With numberOfItems 0 it returns an
                // empty array, and the native list is still freed in finally.
                IntPtr profileList;
                ThrowIfError(PInvokeWlanWrapper.WlanGetProfileList(Client.m_ClientHandle,
                                                 m_Info.interfaceGuid, IntPtr.Zero,
                                                 out profileList));

                try
                {
                    var dataHeader =
                        (NativeWifiProfileInfoListHeader)Marshal.PtrToStructure(profileList,
                                                                              typeof(
                                                                                  NativeWifiProfileInfoListHeader)
                                                                                  );

                    var infos =
                        new NativeWifiProfileInfo[dataHeader.numberOfItems];
                    var dataPtr = profileList.ToInt64() +
                                  Marshal.SizeOf<NativeWifiProfileInfoListHeader>(dataHeader);
                    for (var i = 0; i < dataHeader.numberOfItems; i++)
                    {
                        var info =
                            (NativeWifiProfileInfo)Marshal.PtrToStructure(new IntPtr(dataPtr),
                                                                         typeof(
                                                                             NativeWifiProfileInfo)
                                                                                 );
                        infos[i] = info;
                        dataPtr +=
                            Marshal.SizeOf<NativeWifiProfileInfo>(info);
                    }

                    return infos;
                }
                finally
                {
                    PInvokeWlanWrapper.WlanFreeMemory(profileList);
                }
            }

            /// <summary>
            /// Gets the state of the RADIO.
            /// </summary>
            /// <returns></returns>
            /// <exception cref="Win32Exception"></exception>
            public WlanPhyRadioState GetWlanRadioState()
            {
                // Queries the radio-state opcode, copies the native structure into a
                // WlanRadioState and returns only the first element of its PhyRadioState sequence.
                // First throws when that sequence is empty.
                int dataSize;
                IntPtr retData;
                NativeWifiApiOpcodeValueType wlanOpcodeValueType;
                ThrowIfError(PInvokeWlanWrapper.WlanQueryInterface(Client.m_ClientHandle,
                                                      m_Info.interfaceGuid,
                                                      NativeWifiInterfaceOpcode.ERadioState,
                                                      IntPtr.Zero, out dataSize,
                                                      out retData, out wlanOpcodeValueType));
                try
                {
                    return ((WlanRadioState)Marshal.PtrToStructure(retData,
                                typeof(WlanRadioState))).PhyRadioState.First();
                }
                finally
                {
                    PInvokeWlanWrapper.WlanFreeMemory(retData);
                }
            }

            /// <summary>
            /// Sets the state of the RADIO.
            /// </summary>
            /// <param name="state">The state.</param>
            /// <exception cref="Win32Exception"></exception>
            public void SetWlanRadioState(PhyRadioState state)
            {
                var ptr = IntPtr.Zero;
                try
                {
                    PhyRadioState s = state;
                    
                    var size = Marshal.SizeOf(typeof(WlanPhyRadioState));
                    ptr = Marshal.AllocHGlobal(size);
                    // Only SoftwareRadioState is filled; every other field of WlanPhyRadioState
                    // keeps its default value when marshaled.
                    Marshal.StructureToPtr(new WlanPhyRadioState() {SoftwareRadioState = s}, ptr, true);

                    // The byte count passed is the marshaled size of WlanPhyRadioState computed
                    // above, which matches the block just written.
                    ThrowIfError(PInvokeWlanWrapper.WlanSetInterface(Client.m_ClientHandle,
                                                        m_Info.interfaceGuid,
                                                        NativeWifiInterfaceOpcode.ERadioState,
                                                        (uint)size, ptr, IntPtr.Zero));
                }
                finally
                {
                    Marshal.FreeHGlobal(ptr);
                }
            }

            #endregion  // Public methods

            /// <summary>
            /// Called by the client's dispatcher for ACM and MSM connection events. Subscribers of
            /// WlanConnectionNotificationHandler run first and the wait handles are signaled
            /// afterwards, so an exception from a subscriber leaves both events unsignaled.
            /// </summary>
            public void OnWlanConnection(NativeWifiNotificationData dataNotify,
                                         NativeWifiConnectionNotificationData connectionNotificationData)
            {
                if (WlanConnectionNotificationHandler != null)
                {
                    WlanConnectionNotificationHandler(dataNotify, connectionNotificationData);
                }

                // Only an ACM connection-complete notification releases ConnectSynchronously; the
                // MSM connection events routed here do not.
                if (dataNotify.NotificationSource == NativeWifiNotificationSource.EAcm &&
                    dataNotify.notificationCode ==
                    (int)NativeWifiNotificationCodeAcm.EConnectionComplete)
                {
                    m_connectEvent.Set();
                }

                if (dataNotify.notificationCode == (int) NativeWifiNotificationCodeAcm.EDisconnected)
                {
                    m_disconnectEvent.Set();
                }
            }

            /// <summary>
            /// Reached from the dispatcher only for ACM scan failures, with the reason read from
            /// the notification payload.
            /// </summary>
            public void OnWlanReason(NativeWifiNotificationData dataNotify,
                                     NativeWifiApiReasonCode apiReasonCode)
            {
                if (WlanReasonNotificationHandler != null)
                {
                    WlanReasonNotificationHandler(dataNotify, apiReasonCode);
                }
            }

            /// <summary>
            /// Receives every notification for this interface, whatever its source, after any
            /// source-specific handling in the dispatcher.
            /// </summary>
            public void OnWlanNotification(NativeWifiNotificationData dataNotification)
            {
                WlanNotificationHandler?.Invoke(dataNotification);
            }

            #region Public Properties

            /// <summary>
            /// Gets the unique network interface identifier.
            /// </summary>
            /// <value>
            /// The unique network interface identifier.
            /// </value>
            public Guid InterfaceGuid => m_Info.interfaceGuid;

            /// <summary>
            /// Gets the human readable description of the network interface.
            /// </summary>
            /// <value>
            /// The human readable description of the network interface.
            /// </value>
            public string InterfaceDescription => m_Info.interfaceDescription;

            /// <summary>
            /// Gets the client.
            /// </summary>
            /// <value>
            /// The client.
            /// </value>
            private WlanClient Client { get; }
            #endregion  // Public Properties
        }
        #endregion  // Public Classes

        #region Private Fields

        /// <summary>
        /// Keeps the notification delegate reachable by the garbage collector for as long as native
        /// code may call it. It is null when notifications were not requested.
        /// </summary>
        private GCHandle? m_NotificationHandle;
        /// <summary>
        /// Native client handle. It is IntPtr.Zero before opening and after DeInitClientHandle,
        /// which relies on that value to close the handle only once.
        /// </summary>
        private IntPtr m_ClientHandle;
        /// <summary>
        /// Concurrent bag of OneX status callbacks. Its iteration order is not defined, and adding
        /// the same action twice makes it run twice per update.
        /// </summary>
        private ConcurrentBag<Action<OneXStatus>> m_OneXStatusChangedActions;
        #endregion  // Private Fields
        #region Private Properties

        /// <summary>
        /// Cache of interface wrappers keyed by GUID. It is filled only by the Interfaces getter
        /// and read by the notification dispatcher, and no entry is ever removed.
        /// </summary>
        private Dictionary<Guid, WlanInterface> InterfacesMap { get; } = new Dictionary<Guid, WlanInterface>();
        
        #endregion  // Private Properties

        #region Constructor

        /// <summary>
        /// The handle is opened first; with registerNotifications true, the native callback is
        /// registered before the constructor returns.
        /// </summary>
        public WlanClient(bool registerNotifications = false)
        {
            InitClientHandle(registerNotifications);
            m_OneXStatusChangedActions = new ConcurrentBag<Action<OneXStatus>>();
        }
        #endregion  // Constructor

        #region Destructor

        /// <summary>
        /// Finalizer path for clients that were never disposed; it closes the handle and frees the
        /// delegate's GC handle.
        /// </summary>
        ~WlanClient()
        {
            DeInitClientHandle();
        }

        /// <summary>
        /// A repeated call does nothing because of the zero-handle check, and suppressing
        /// finalization stops the finalizer from trying again.
        /// </summary>
        public void Dispose()
        {
            DeInitClientHandle();
            GC.SuppressFinalize(this);
        }
        #endregion  // Destructor

        #region Helper Methods

        /// <summary>
        /// Initializes the client handle.
        /// </summary>
        /// <param name="registerNotifications">if set to <c>true</c> [register notifications].</param>
        /// <exception cref="Win32Exception"></exception>
        private void InitClientHandle(bool registerNotifications = false)
        {
            // Closes whatever handle is currently held before opening a new one, so
            // re-initialization from Interfaces does not leave the old handle open.
            PInvokeWlanWrapper.WlanCloseHandle(m_ClientHandle, IntPtr.Zero);
            m_ClientHandle = IntPtr.Zero;
            uint negotiatedVersion;
            // The first argument is the requested client version. negotiatedVersion receives the
            // version the service agreed to and is not inspected.
            ThrowIfError(PInvokeWlanWrapper.WlanOpenHandle(2, IntPtr.Zero,
                                           out negotiatedVersion, out m_ClientHandle));

            if (registerNotifications)
            {
                // The delegate is held by a GCHandle because native code keeps the function
                // pointer after this method returns; without it, the delegate could be collected
                // while still registered.
                NativeWifiNotificationCallbackDelegate nwnc = OnWlanNotification;
                m_NotificationHandle = GCHandle.Alloc(nwnc, GCHandleType.Normal);

                NativeWifiNotificationSource prevNotifSrc;
                // Registers for every notification source with the ignore-duplicate argument set
                // to true. The previous source mask that comes back is discarded.
                ThrowIfError(PInvokeWlanWrapper.WlanRegisterNotification(m_ClientHandle,
                                NativeWifiNotificationSource.EAll, true, nwnc, IntPtr.Zero,
                                IntPtr.Zero, out prevNotifSrc));
            }
        }

        /// <summary>
        /// De initializes the client handle.
        /// </summary>
        private void DeInitClientHandle()
        {
            // The handle check makes a second call from Dispose or the finalizer a no-op. The
            // GCHandle is freed only while a client handle is still open.
            if (m_ClientHandle != IntPtr.Zero)
            {
                PInvokeWlanWrapper.WlanCloseHandle(m_ClientHandle, IntPtr.Zero);
                m_ClientHandle = IntPtr.Zero;
                m_NotificationHandle?.Free();
            }
        }

        /// <summary>
        /// Decodes a connection notification payload. It returns null when the native payload is
        /// smaller than the managed structure, and callers then report nothing. When the reason
        /// code is nonzero, the structure is returned as read. Otherwise the profile XML, stored
        /// inline in the payload from the profileXml field onward, is read as a UTF-16 string and
        /// placed into that field.
        /// </summary>
        private static NativeWifiConnectionNotificationData? ParseWlanConnectionNotification(
                                                                                            ref
                                                                                                NativeWifiNotificationData
                                                                                                notificationData)
        {
            var expectedSize =
                Marshal.SizeOf(typeof(NativeWifiConnectionNotificationData));
            if (notificationData.DataSize < expectedSize)
            {
                return null;
            }

            var connNotifyData =
                (NativeWifiConnectionNotificationData)Marshal.PtrToStructure(
                                                                                notificationData
                                                                                   .dataPtr
                                                                                , typeof(
                                                                                     NativeWifiConnectionNotificationData)
                                                                              );

            if (connNotifyData.nativeWifiApiReasonCode != 0)
            {
                return connNotifyData;
            }

            // The address is the payload start plus the field offset of profileXml. With an offset
            // of K bytes, the string is read from dataPtr + K up to its terminating null.
            var profileXmlPtr = new IntPtr(
                                              ((IntPtr)notificationData.dataPtr).ToInt64() +
                                              (int)Marshal.OffsetOf(
                                                                       typeof(
                                                                           NativeWifiConnectionNotificationData)
                                                                     , "profileXml"
                                                                    )
                                          );
            connNotifyData.profileXml = Marshal.PtrToStringUni(profileXmlPtr);

            return connNotifyData;
        }

        #endregion  // Helpers

        #region Event Handling

        /// <summary>
        /// Native callback registered in InitClientHandle. It looks up the wrapper for the
        /// notification's GUID, which is null when Interfaces has not yet returned that adapter. It
        /// then decodes ACM, MSM and OneX payloads case by case and always ends by forwarding the
        /// raw notification to that wrapper. Unlisted codes and other sources skip the decoding and
        /// reach only that final forward.
        /// </summary>
        private void OnWlanNotification(ref NativeWifiNotificationData notificationData, IntPtr context)
        {
            var wlanInterface = InterfacesMap.ContainsKey(notificationData.interfaceGuid) ? InterfacesMap[notificationData.interfaceGuid] : null;
            InternalLog.LogDebug(notificationData.NotificationSource.ToString());
            switch (notificationData.NotificationSource)
            {
                case NativeWifiNotificationSource.EAcm:
                    var acmNotificationCode =
                        (NativeWifiNotificationCodeAcm)notificationData.notificationCode;
                    InternalLog.LogDebug(acmNotificationCode.ToString());
                    switch (acmNotificationCode)
                    {
                        case NativeWifiNotificationCodeAcm.EScanFail:
                            // The ACM scan-fail payload is read as a 32-bit integer only when
                            // DataSize is at least the size of the reason-code enum's underlying
                            // type. A shorter payload is ignored.
                            var size = Marshal.SizeOf(Enum.GetUnderlyingType(typeof(NativeWifiApiReasonCode)));
                            if (notificationData.DataSize >= size)
                            {
                                var apiReason = (NativeWifiApiReasonCode)Marshal.ReadInt32(notificationData.dataPtr);
                                wlanInterface?.OnWlanReason(notificationData, apiReason);
                            }
                            break;
                        case NativeWifiNotificationCodeAcm.EConnectionComplete:
                        case NativeWifiNotificationCodeAcm.EConnectionAttemptFail:
                        case NativeWifiNotificationCodeAcm.EConnectionStart:
                        case NativeWifiNotificationCodeAcm.EDisconnected:
                        case NativeWifiNotificationCodeAcm.EDisconnecting:
                            // Start, completion, failure and disconnect events share one payload
                            // shape and are decoded by ParseWlanConnectionNotification; a null
                            // result means the payload was too small.
                            var conNotifyData =
                                ParseWlanConnectionNotification(ref notificationData);
                            if (conNotifyData.HasValue)
                            {
                                wlanInterface?.OnWlanConnection(notificationData, conNotifyData.Value);
                            }
                            break;
                    }

                    break;

                case NativeWifiNotificationSource.EMsm:
                    var msmNotificationCode =
                        (NativeWifiNotificationCodeMsm)notificationData.notificationCode;
                    InternalLog.LogDebug(msmNotificationCode.ToString());
                    switch (msmNotificationCode)
                    {
                        case NativeWifiNotificationCodeMsm.EDisassociating:
                        case NativeWifiNotificationCodeMsm.EAdapterRemoval:
                        case NativeWifiNotificationCodeMsm.EDisconnected:
                        case NativeWifiNotificationCodeMsm.EPeerJoin:
                        case NativeWifiNotificationCodeMsm.EPeerLeave:
                        case NativeWifiNotificationCodeMsm.ERoamingEnd:
                        case NativeWifiNotificationCodeMsm.ERoamingStart:
                        case NativeWifiNotificationCodeMsm.EConnected:
                        case NativeWifiNotificationCodeMsm.EAuthenticating:
                        case NativeWifiNotificationCodeMsm.EAssociating:
                        case NativeWifiNotificationCodeMsm.EAssociated:
                            // These MSM codes carry the same connection payload as the ACM
                            // connection events and take the same path to OnWlanConnection.
                            var conNotifyData =
                                ParseWlanConnectionNotification(ref notificationData);
                            if (conNotifyData.HasValue)
                            {
                                wlanInterface?.OnWlanConnection(notificationData, conNotifyData.Value);
                            }
                            break;
                    }

                    break;
                case NativeWifiNotificationSource.EOneX:
                    var oneXNotificationCode =
                        (NativeWifiNotificationCodeOneX)notificationData.notificationCode;
                    InternalLog.LogDebug(oneXNotificationCode.ToString());
                    switch (oneXNotificationCode)
                    {
                        case NativeWifiNotificationCodeOneX.OneXNotificationTypeResultUpdate:
                            try
                            {
                                // Copies the result-update payload and logs its status, reason and
                                // error. It then runs each registered action on a snapshot of the
                                // bag, so an action added during the loop first runs on the next
                                // update.
                                var resultUpdateData = Marshal.PtrToStructure<OneXResultUpdateData>(notificationData.dataPtr);
                                
                                var status = resultUpdateData.OneXStatus.OneXAuthStatus;
                                InternalLog.LogDebug(status.ToString());
                                InternalLog.LogDebug(resultUpdateData.OneXStatus.DwReason.ToString());
                                InternalLog.LogDebug(resultUpdateData.OneXStatus.DwError.ToString());
                                // ForEach stops at the first action that throws. The catch below
                                // logs the exception, and later actions in the snapshot do not run
                                // for this notification.
                                m_OneXStatusChangedActions.ToList().ForEach(action => { action(resultUpdateData.OneXStatus); });
                            }
                            catch (Exception e)
                            {
                                InternalLog.LogError(e.ToString());
                            }
                            break;
                        case NativeWifiNotificationCodeOneX.OneXNotificationTypeAuthRestarted:
                            // The auth-restart payload is read as a 32-bit reason and only logged;
                            // it is not passed to any callback or wrapper.
                            var reason = (OneXAuthRestartReason)Marshal.ReadInt32(notificationData.dataPtr);
                            InternalLog.LogDebug(reason.ToString());
                            break;
                    }

                    break;
            }

            // Runs for every notification whose GUID is in the cache, after the source-specific
            // handling above.
            wlanInterface?.OnWlanNotification(notificationData);
        }
        #endregion  // Event Handling

        

        #region Public Properties

        /// <summary>
        /// Gets the interfaces.
        /// </summary>
        /// <value>
        /// The interfaces.
        /// </value>
        public IWlanClient.IWlanInterface[] Interfaces
        {
            // Enumerates adapters on each read. On return code 6, the handle is reopened without
            // notification registration and the enumeration is tried once more through
            // ThrowIfError. Any other code goes straight to ThrowIfError.
            get
            {
                IntPtr ifaceList;
                var rc = PInvokeWlanWrapper.WlanEnumInterfaces(m_ClientHandle, IntPtr.Zero, out ifaceList);
                if (rc == 6)
                {
                    //May happen when interface disappear all of sudden.
                    InitClientHandle(registerNotifications: false);
                    ThrowIfError(PInvokeWlanWrapper.WlanEnumInterfaces(m_ClientHandle, IntPtr.Zero, out ifaceList));
                }
                else
                {
                    ThrowIfError(rc);
                }

                try
                {
                    // Walks the list with the same header-then-entries layout as the other lists.
                    // With two entries of S bytes after a header of H bytes, entries are read at
                    // base+H and base+H+S.
                    var header = (NativeWifiInterfaceInfoListHeader)Marshal.PtrToStructure(ifaceList,
                                                                              typeof(
                                                                                  NativeWifiInterfaceInfoListHeader)
                                                                                         );
                    var dataPtr = ifaceList.ToInt64() +
                                  Marshal.SizeOf<
                                      NativeWifiInterfaceInfoListHeader>(header);
                    var interfaces = new WlanInterface[header.numberOfItems];
                    for (var i = 0; i < header.numberOfItems; i++)
                    {
                        var interfaceInfo =
                            (NativeWifiInterfaceInfo)Marshal.PtrToStructure(new IntPtr(dataPtr),
                                                                           typeof(
                                                                               NativeWifiInterfaceInfo)
                                                                                   );
                        dataPtr += Marshal.SizeOf<
                            NativeWifiInterfaceInfo>(interfaceInfo);

                        // An existing wrapper for a GUID is reused so its subscribers and wait
                        // handles stay attached, and it keeps the info from its first enumeration.
                        // A new GUID gets a fresh wrapper, which is added to the cache.
                        var wlanInterface = InterfacesMap.ContainsKey(interfaceInfo.interfaceGuid)
                            ? InterfacesMap[interfaceInfo.interfaceGuid]
                            : new WlanInterface(this, interfaceInfo);
                        interfaces[i] = wlanInterface;
                        InterfacesMap[interfaceInfo.interfaceGuid] = wlanInterface;
                    }

                    return interfaces;
                }
                finally
                {
                    PInvokeWlanWrapper.WlanFreeMemory(ifaceList);
                }
            }
        }

        /// <summary>
        /// Sends a driver-type IHV control request. The first bufferSize bytes of bufferToSend are
        /// copied to unmanaged memory, so bufferToSend must hold at least that many bytes or
        /// Marshal.Copy throws. After the native call, the input block is copied back into
        /// bufferToSend, and a new array of outBufferSize bytes receives the output. result holds
        /// the native return code, which is not passed to ThrowIfError, and actualOutSize receives
        /// the byte count the call reported.
        /// </summary>
        public void WlanIhvControl(Guid clientsGuid, ref byte[] bufferToSend, int bufferSize, ref byte[] outBuffer, int outBufferSize, ref int actualOutSize, ref int result)
        {
            var inPtr = Marshal.AllocHGlobal(bufferSize);
            var outPtr = Marshal.AllocHGlobal(outBufferSize);

            var sizeOut = new IntPtr(actualOutSize);
            var outBuff = new byte[outBufferSize];

            Marshal.Copy(bufferToSend, 0, inPtr, bufferSize);

            result = PInvokeWlanWrapper.WlanIhvControl(m_ClientHandle, clientsGuid,
                        NativeWifiIhvControlType.EWlanIhvControlTypeDriver, bufferSize, inPtr, outBufferSize, outPtr, out sizeOut);

            Marshal.Copy(inPtr, bufferToSend, 0, bufferSize);
            // All outBufferSize bytes are copied, so callers should read only the first
            // actualOutSize bytes of outBuffer.
            Marshal.Copy(outPtr, outBuff, 0, outBufferSize);
            outBuffer = outBuff;
            actualOutSize = sizeOut.ToInt32();
            Marshal.FreeHGlobal(inPtr);
            Marshal.FreeHGlobal(outPtr);
        }

        /// <summary>
        /// Gets the string for reason code.
        /// </summary>
        /// <param name="apiReasonCode">The API reason code.</param>
        /// <returns></returns>
        /// <exception cref="Win32Exception"></exception>
        public string GetStringForReasonCode(NativeWifiApiReasonCode apiReasonCode)
        {
            // A 1024-character buffer is passed with its capacity as the size, so the native call
            // has that many characters to write the text into.
            var apiReason = new StringBuilder(1024);
            ThrowIfError(PInvokeWlanWrapper.WlanReasonCodeToString(apiReasonCode,
                                                     apiReason.Capacity,
                                                     apiReason, IntPtr.Zero));

            return apiReason.ToString();
        }
        #endregion  // Public  Properties

        #region Public Methods

        /// <summary>
        /// Actions stay registered for the client's lifetime and run from the notification callback
        /// on each OneX result update. They are only invoked if the client was created with
        /// registerNotifications true.
        /// </summary>
        public void RegisterForOneXStatusChanged(Action<OneXStatus> action)
        {
            m_OneXStatusChangedActions.Add(action);
        }

        #endregion
    }
}

namespace WiFi.Core.Imp.Service.Windows.NativeWifi
{
    using System;
    using System.ComponentModel;
    using System.Linq;
    using System.Runtime.InteropServices;
    using Types.Extensions.ByteExtensions;
    using WiFi.Core.Api.Oids.Sender.Imp;
    using WiFi.Core.Api.Service.Exceptions;
    using WiFi.Core.Api.Service.Windows.Data;
    using WiFi.Core.Imp.Service.Windows.NativeWifi.Native;

    /// <summary>
    /// Native Wifi (wlanapi) access to the adapter: finds the Intel interface and sends OID
    /// commands to its driver through the IHV control channel. One instance serves the process.
    /// </summary>
    internal sealed class NativeWifiService : INativeWifiService
    {
        /// <summary>
        /// Lazy's default mode creates the single instance once, even under concurrent first
        /// access.
        /// </summary>
        private static readonly Lazy<NativeWifiService> LazyCurrent = new Lazy<NativeWifiService>(() => new NativeWifiService());
        private readonly object m_Lock = new object();
        /// <summary>
        /// IntPtr.Zero means no client handle is open.
        /// </summary>
        private IntPtr m_ClientHandle = IntPtr.Zero;

        internal static NativeWifiService Current => LazyCurrent.Value;

        private NativeWifiService()
        {
        }

        public Guid GetInterfaceId()
        {
            return FindInterface().interfaceGuid;
        }

        public string GetInterfaceDescription()
        {
            return FindInterface().interfaceDescription;
        }

        /// <summary>
        /// Sends the headers and data of the command and reads the reply back into its headers. A
        /// nonzero wlanapi result or driver return code gives a failed header; the reply data
        /// after the headers is returned.
        /// </summary>
        public WiFiDriverArrayValueTypeDataResponse<byte> SendOid(ref WiFiDriverOidCommand command)
        {
            // The headers are written as packed bytes, so they are placed back to back with no
            // padding between them.
            var header = command.CommandHeader.GetBytes();
            var extendedHeader = command.CommandExtendedHeader.HasValue
                ? command.CommandExtendedHeader.Value.GetBytes()
                : new byte[0];
            // Where the data begins in the reply, since the reply repeats the same headers.
            var headersLength = header.Length + extendedHeader.Length;
            // Request layout: header, optional extended header, then data; null OidData sends only
            // the headers.
            var request = header.Concat(extendedHeader).Concat(command.OidData ?? new byte[0]).ToArray();
            // The reply may be as long as the request, as for a read that returns the buffer sent.
            var outBufferSize = Math.Max(request.Length, NativeWiFiApi.MaxBufferSize);
            // Both unmanaged buffers are freed in the finally block on every path.
            var inBuffer = Marshal.AllocHGlobal(request.Length);
            var outBuffer = Marshal.AllocHGlobal(outBufferSize);
            try
            {
                Marshal.Copy(request, 0, inBuffer, request.Length);
                int result;
                IntPtr bytesReturned;
                // The lock is re-entrant, so GetClientHandle and FindInterface can take it again
                // inside this block.
                lock (m_Lock)
                {
                    // The interface is looked up on every send; this throws when no Intel
                    // interface is listed.
                    var interfaceId = FindInterface().interfaceGuid;
                    result = NativeWiFiApi.WlanIhvControl(GetClientHandle(), interfaceId,
                        NativeWifiIhvControlType.EWlanIhvControlTypeDriver, (uint)request.Length, inBuffer,
                        (uint)outBufferSize, outBuffer, out bytesReturned);
                }

                if (result != 0)
                {
                    // Win32Exception gives the system message for the wlanapi error code.
                    return Failed((uint)result, $"OID 0x{command.CommandHeader.OidId:X8}: {new Win32Exception(result).Message}");
                }

                // wlanapi writes a DWORD count into the pointer-sized value, so only its low half counts.
                var reply = new byte[Math.Min(unchecked((uint)bytesReturned.ToInt64()), outBufferSize)];
                Marshal.Copy(outBuffer, reply, 0, reply.Length);
                // Both headers must be present before they can be read back.
                if (reply.Length < headersLength)
                {
                    return Failed(0, $"OID 0x{command.CommandHeader.OidId:X8}: reply of {reply.Length} bytes is shorter than its headers.");
                }

                // The reply headers replace the caller's headers through the ref parameter.
                command.CommandHeader = NativeStructBytes.FromBytes<WiFiDriverOidCommandHeader>(reply);
                if (command.CommandExtendedHeader.HasValue)
                {
                    // The extended header sits right after the first header, as it did in the
                    // request.
                    var replyExtendedHeader = NativeStructBytes.FromBytes<WiFiDriverOidCommandExtendedHeader>(reply, header.Length);
                    command.CommandExtendedHeader = replyExtendedHeader;
                    // The control call succeeded but the driver reported a failure; the updated
                    // headers are already on the command.
                    if (replyExtendedHeader.ulReturnCode != 0)
                    {
                        return Failed(replyExtendedHeader.ulReturnCode,
                            $"OID 0x{command.CommandHeader.OidId:X8} failed with driver status 0x{replyExtendedHeader.ulReturnCode:X8}.");
                    }
                }

                // An empty array when the reply holds only the headers.
                command.OidData = reply.Skip(headersLength).ToArray();
                return new WiFiDriverArrayValueTypeDataResponse<byte>
                {
                    OidResponseHeader = new WiFiDriverResponseHeader
                    {
                        Result = true,
                        ErrorMessage = string.Empty,
                        ResultSize = (uint)command.OidData.Length
                    },
                    OidResponseData = command.OidData
                };
            }
            finally
            {
                Marshal.FreeHGlobal(inBuffer);
                Marshal.FreeHGlobal(outBuffer);
            }
        }

        public void Dispose()
        {
            lock (m_Lock)
            {
                // A second Dispose does nothing; a later send opens a new handle.
                if (m_ClientHandle != IntPtr.Zero)
                {
                    NativeWiFiApi.WlanCloseHandle(m_ClientHandle, IntPtr.Zero);
                    m_ClientHandle = IntPtr.Zero;
                }
            }
        }

        /// <summary>
        /// ErrorCode holds a wlanapi error or a driver status, and 0 for a reply too short for its
        /// headers.
        /// </summary>
        private static WiFiDriverArrayValueTypeDataResponse<byte> Failed(uint errorCode, string errorMessage)
        {
            return new WiFiDriverArrayValueTypeDataResponse<byte>
            {
                OidResponseHeader = new WiFiDriverResponseHeader
                {
                    Result = false,
                    ErrorCode = errorCode,
                    ErrorMessage = errorMessage
                }
            };
        }

        /// <summary>
        /// Opens the client handle on first use, and again after Dispose.
        /// </summary>
        private IntPtr GetClientHandle()
        {
            lock (m_Lock)
            {
                if (m_ClientHandle == IntPtr.Zero)
                {
                    // The negotiated version is discarded.
                    var result = NativeWiFiApi.WlanOpenHandle(NativeWiFiApi.NativeWifiClientVersionLonghorn, IntPtr.Zero,
                        out _, out var clientHandle);
                    if (result != 0)
                    {
                        // Failure to open throws, so callers never get a zero handle.
                        throw new Win32Exception(result);
                    }

                    m_ClientHandle = clientHandle;
                }

                return m_ClientHandle;
            }
        }

        /// <summary>
        /// A disabled adapter is not listed at all, which throws <see cref="WiFiDriverDisabledException"/>;
        /// listed interfaces none of which is an Intel WiFi one throw
        /// <see cref="IntelWiFiInterfaceNotDetectedException"/>.
        /// </summary>
        private PInvokeWlanWrapper.NativeWifiInterfaceInfo FindInterface()
        {
            // Interfaces are enumerated again on every call, so adapter changes are seen.
            var result = NativeWiFiApi.WlanEnumInterfaces(GetClientHandle(), IntPtr.Zero, out var interfaceList);
            if (result != 0)
            {
                throw new Win32Exception(result);
            }

            try
            {
                // The list is a header followed by NumberOfItems entries laid out back to back.
                var header = Marshal.PtrToStructure<NativeWifiInterfaceInfoListHeader>(interfaceList);
                var firstEntry = interfaceList + Marshal.SizeOf<NativeWifiInterfaceInfoListHeader>();
                var entrySize = Marshal.SizeOf<PInvokeWlanWrapper.NativeWifiInterfaceInfo>();
                var interfaces = Enumerable.Range(0, (int)header.NumberOfItems)
                    .Select(i => Marshal.PtrToStructure<PInvokeWlanWrapper.NativeWifiInterfaceInfo>(firstEntry + i * entrySize))
                    .ToList();
                if (interfaces.Count == 0)
                {
                    throw new WiFiDriverDisabledException();
                }

                var intelInterfaces = interfaces
                    .Where(i => WifiOidSender.IsIntelWifiDevice(i.interfaceDescription) && i.interfaceGuid != Guid.Empty)
                    .ToList();
                if (intelInterfaces.Count == 0)
                {
                    throw new IntelWiFiInterfaceNotDetectedException(interfaces.Select(i => i.interfaceDescription));
                }

                // When several Intel interfaces are listed, the first one is used.
                return intelInterfaces[0];
            }
            finally
            {
                // The entries were already copied into managed structs, so the native list can be
                // freed even when this method throws.
                NativeWiFiApi.WlanFreeMemory(interfaceList);
            }
        }
    }
}

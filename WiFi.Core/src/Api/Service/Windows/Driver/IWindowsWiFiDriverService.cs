namespace WiFi.Core.Api.Service.Windows.Driver
{
    using System;
    using WiFi.Core.Api.Service.Windows.Data;

    /// <summary>
    /// Public interface to query driver information
    /// </summary>
    public interface IWindowsWiFiDriverService : IDisposable
    {
        /// <summary>
        /// Obtears Driver ID from Windows Registers
        /// </summary>
        /// <returns></returns>
        Guid GetCurrentDriverId();

        /// <summary>
        /// Obtains the WiFi Driver index
        /// </summary>
        /// <returns></returns>
        int GetCurrentDriverIndex();

        /// <summary>
        /// Obtains driver description. Throws exception if disabled
        /// </summary>
        /// <returns></returns>
        string GetCurrentDriverDescription(bool throwErrorIfDisabled=true);
        
        /// <summary>
        /// Returns the adapter's MAC address as raw bytes, not as a formatted string.
        /// </summary>
        byte[] GetCurrentDriverMacAddress();

        /// <summary>
        /// Obtains driver device id from Windows Registers
        /// </summary>
        /// <returns></returns>
        string GetCurrentDriverDeviceId();

        /// <summary>
        /// Obtains driver version from Windows Registers
        /// </summary>
        /// <returns></returns>
        string GetCurrentDriverVersion();

        /// <summary>
        /// obtains manual query reg
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        object QueryDriverRegValue(string name);

        /// <summary>
        /// Obtains driver driver main sys file
        /// </summary>
        /// <returns></returns>
        string GetCurrentDriverSysFileName();

        /// <summary>
        /// Obtains driver driver main sys file path inside system
        /// </summary>
        /// <returns></returns>
        string GetCurrentDriverSysFilePath();

        /// <summary>
        /// Enable and Disable switch the adapter on or off and report the outcome as a bool.
        /// </summary>
        bool Enable();
        bool Disable();

        /// <summary>
        /// Releases the adapter's IP address and returns whether the release succeeded.
        /// </summary>
        bool IpRelease();

        /// <summary>
        /// Renews the adapter's IP address and returns whether the renewal succeeded.
        /// </summary>
        bool IpRenew();

        /// <summary>
        /// Unlocks all hidden wifi driver OIDs
        /// </summary>
        /// <param name="force">If set on forces unlock</param>
        /// <returns></returns>
        bool UnLockDebugOidsHandlers(bool force=true);

        /// <summary>
        /// Send a query Oid request, with no input parameters
        /// </summary>
        /// <typeparam name="TResponseType">Result or Response data type</typeparam>
        /// <typeparam name="TOidType">Oid enum type</typeparam>
        /// <param name="oidData">Oid data command</param>
        /// <returns></returns>
        WiFiDriverValueTypeDataResponse<TResponseType> SendQueryOid<TResponseType, TOidType>(WiFiDriverOid<TOidType> oidData) 
            where TResponseType : struct
            where TOidType : class;

        /// <summary>
        /// Send a query Oid request, with the same type as Input and Response Param
        /// </summary>
        /// <typeparam name="TResponseType">Type Response and Result type</typeparam>
        /// <typeparam name="TOidType">Oid type value enumeration class</typeparam>
        /// <param name="oidData">Oid Data Input request</param>
        /// <remarks>This method should be used with caution, because it uses marshalling</remarks>
        /// <returns></returns>
        WiFiDriverRefTypeDataResponse<TResponseType> SendQueryOid<TResponseType, TOidType>(WiFiDriverOid<TOidType> oidData, TResponseType responseTypeObj)
            where TResponseType : class
            where TOidType : class;

        /// <summary>
        /// Send a Set OID command and returns single value type
        /// </summary>
        /// <typeparam name="TResponseType">Response value type</typeparam>
        /// <typeparam name="TOidType">Oid enumerated type</typeparam>
        /// <param name="oidData">Oid data</param>
        /// <returns></returns>
        WiFiDriverValueTypeDataResponse<TResponseType> SendSetOid<TResponseType, TOidType>(WiFiDriverOid<TOidType> oidData)
            where TResponseType : struct
            where TOidType : class;

        /// <summary>
        /// Sends a Method Oid command
        /// </summary>
        /// <typeparam name="TResponseType"></typeparam>
        /// <typeparam name="TOidType"></typeparam>
        /// <param name="oidData"></param>
        /// <returns></returns>
        WiFiDriverRefTypeDataResponse<TResponseType> SendMethodOid<TResponseType, TOidType>(WiFiDriverOid<TOidType> oidData, TResponseType responseTypeObj)
             where TResponseType : class
             where TOidType : class;

        /// <summary>
        /// Writes an unsigned 32-bit value to the named registry setting of the current adapter;
        /// returns whether the write succeeded.
        /// </summary>
        bool SetRegKey(string regKeyName, uint regKeyValue);
    }
}

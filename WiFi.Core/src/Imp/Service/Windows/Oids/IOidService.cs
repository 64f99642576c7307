namespace WiFi.Core.Imp.Service.Windows.Oids
{
    using System;
    using WiFi.Core.Api.Service.Windows.Data;

    /// <summary>
    /// Oid Service Definitions for Sending commands, querying and setting values
    /// </summary>
    internal interface IOidService : IDisposable
    {
        /// <summary>
        /// Queries Value Type values
        /// </summary>
        /// <typeparam name="TResponseType">Response Type</typeparam>
        /// <typeparam name="TOidType">Oid Oject</typeparam>
        /// <param name="oidData"></param>
        /// <returns></returns>
        WiFiDriverValueTypeDataResponse<TResponseType> SendQueryOid<TResponseType, TOidType>(WiFiDriverOid<TOidType> oidData) 
            where TResponseType : struct
            where TOidType : class;

        /// <summary>
        /// Queries Ref Type Value 
        /// </summary>
        /// <typeparam name="TResponseType"></typeparam>
        /// <typeparam name="TOidType"></typeparam>
        /// <param name="oidData"></param>
        /// <param name="responseTypeObj"></param>
        /// <returns></returns>
        WiFiDriverRefTypeDataResponse<TResponseType> SendQueryOid<TResponseType, TOidType>(WiFiDriverOid<TOidType> oidData, TResponseType responseTypeObj)
            where TResponseType : class
            where TOidType : class;

        /// <summary>
        /// Set request whose response carries a single value-type result.
        /// </summary>
        WiFiDriverValueTypeDataResponse<TResponseType> SendSetOid<TResponseType, TOidType>(WiFiDriverOid<TOidType> oidData) 
            where TResponseType : struct
            where TOidType : class;

        /// <summary>
        /// Method request that takes no input object and returns a value-type result.
        /// </summary>
        WiFiDriverValueTypeDataResponse<TResponseType> SendMethodOid<TResponseType, TOidType>(WiFiDriverOid<TOidType> oidData) 
            where TResponseType : struct
            where TOidType : class;

        /// <summary>
        /// Method request for reference-type results. responseTypeObj gives the object shape and is
        /// marshalled, so its layout must match the data the driver returns.
        /// </summary>
        WiFiDriverRefTypeDataResponse<TResponseType> SendMethodOid<TResponseType, TOidType>(WiFiDriverOid<TOidType> oidData, TResponseType responseTypeObj)
            where TResponseType : class
            where TOidType : class;


    }
}

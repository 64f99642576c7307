namespace WiFi.Core.Api.Oids.Sender
{
    /// <summary>
    /// Sends typed OID structures. The overloads either return the reply bytes or fill a given
    /// response structure.
    /// </summary>
    public interface IOidSender<in T>
    {
        /// <summary>
        ///     Send OID
        /// </summary>
        /// <param name="oidNumber"></param>
        /// <param name="oidStructure"></param>
        /// <param name="isNeedResponse"></param>
        /// <returns></returns>
        int SendOid(uint oidNumber, T oidStructure,bool isNeedResponse);
        /// <summary>
        ///     Send OID and Get Response
        /// </summary>
        /// <param name="oidNumber"></param>
        /// <param name="oidStructure"></param>
        /// <param name="status"></param>
        /// <returns></returns>
        byte[] SendOidWithResponse(uint oidNumber, T oidStructure, out int status);

        /// <summary>
        ///     Send OID and Get Response
        /// </summary>
        /// <param name="oidNumber"></param>
        /// <param name="oidStructure"></param>
        /// <param name="oidResponse"></param>
        /// <returns></returns>
        int SendOidWithResponse(uint oidNumber, T oidStructure,T oidResponse);

        /// <summary>
        ///     Get OID Response
        /// </summary>
        /// <param name="oidNumber"></param>
        /// <returns></returns>
        bool OidResponse(uint oidNumber, T response);

        /// <summary>
        ///     Get OID Response
        /// </summary>
        /// <param name="oidNumber"></param>
        /// <returns></returns>
        byte[] OidResponse(uint oidNumber);
    }
} 

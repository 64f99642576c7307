namespace WiFi.Core.Api.Oids.Sender
{
    /// <summary>
    /// Low-level sender of an already packed OID buffer.
    /// </summary>
    public interface IOidSender
    {
        /// <summary>
        /// Send oid only without result
        /// </summary>
        /// <param name="oidData"></param>
        /// <param name="dataLength"></param>
        /// <param name="responseData"></param>
        /// <param name="responseDataLength"></param>
        /// <returns></returns>
        int SendOid(byte[] oidData, int dataLength, out byte[] responseData,  out int responseDataLength );
    }
} 

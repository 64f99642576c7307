/*
 * Reads and writes device registers through a direct-access OID that is sent by an injected OID
 * service. Each public call builds a DirectAccessStruct with the register address, and the value
 * for writes. It tags the struct with HostAccessDefs.DirectRegisterOidNumber and sends it as a
 * query for reads or a set for writes. The read-modify-write path runs a read and then a write on
 * the same address, and it stops if the read fails. Disposing the instance disposes the OID
 * service it was given.
 */
using System;
using WiFi.Core.Api.Service.Register;
using WiFi.Core.Api.Service.Windows.Data;
using WiFi.Core.Imp.Service.Data;
using WiFi.Core.Imp.Service.Windows.Oids;

namespace WiFi.Core.Imp.Service.Register
{
    public class CsrRegisterService :  ICsrRegisterService, IDisposable
    {
        private readonly IOidService m_OidService;

        /// <summary>
        /// Builds the service over a new OidService, so the returned instance is the only holder of
        /// that OID service and disposes it.
        /// </summary>
        public static ICsrRegisterService CreateNew()
        {
            return new CsrRegisterService(new OidService());
        }
        /// <summary>
        /// Takes an existing OID service, which can be shared with other objects. Disposing any one
        /// holder disposes the service for all of them.
        /// </summary>
        internal CsrRegisterService(IOidService oidService)
        {
            m_OidService = oidService;
        }

        #region Implementation of ICsrRegisterService

        public WiFiDriverValueTypeDataResponse<uint> ReadCsrRegister(uint csrRegisterAddress)
        {
            // Value is left at zero because a query ignores it; the register contents come back as
            // the uint data of the query response.
            var driverOid = new WiFiDriverOid<DirectAccessStruct>
                            {
                                    OidId   = HostAccessDefs.DirectRegisterOidNumber,
                                    OidData = new DirectAccessStruct
                                              {
                                                      Address = csrRegisterAddress,
                                                      Value   = default(uint)
                                              }
                            };

            return SendReadDirectOid(driverOid);
        }

        public WiFiDriverValueTypeDataResponse<bool> WriteCsrRegister(uint csrRegisterAddress, uint value)
        {
            var driverOid = new WiFiDriverOid<DirectAccessStruct>
                            {
                                    OidId   = HostAccessDefs.DirectRegisterOidNumber,
                                    OidData = new DirectAccessStruct
                                              {
                                                      Address = csrRegisterAddress,
                                                      Value   = value
                                              }
                            };

            var writeResponse = SendWriteDirectOid(driverOid);

            // The write's uint payload is dropped. Success is reported by copying the header's
            // Result flag into the bool data, so OidResponseData always equals
            // OidResponseHeader.Result.
            var response = new WiFiDriverValueTypeDataResponse<bool>
                           {
                                   OidResponseHeader = writeResponse.OidResponseHeader,
                                   OidResponseData   = writeResponse.OidResponseHeader.Result
                           };

            return response;
        }
        /// <summary>
        /// Preforms a read-modify-write on a CSR reg while keeping any unmodified bytes.
        /// </summary>
        public WiFiDriverValueTypeDataResponse<bool> ReadModifyWriteCsrRegister(uint csrRegisterAddress, uint value)
        {
            WiFiDriverValueTypeDataResponse<uint> readResponse = ReadCsrRegister(csrRegisterAddress);

            // If the read fails, nothing is written, and the read's header is returned so the
            // caller sees that failure.
            if (!readResponse.OidResponseHeader.Result)
            {
                return new WiFiDriverValueTypeDataResponse<bool>
                       {
                               OidResponseData = false,
                               OidResponseHeader = readResponse.OidResponseHeader
                       };
            }

            // The new value is ORed into the current contents, so bits can be set but never
            // cleared. Reading 0x0000000F and passing 0x00000030 writes 0x0000003F, and passing 0
            // writes back the value that was read.
            return WriteCsrRegister(csrRegisterAddress,
                                    readResponse.OidResponseData | value);
        }

        #endregion
        internal WiFiDriverValueTypeDataResponse<uint> SendReadDirectOid(WiFiDriverOid<DirectAccessStruct> directAccessOid)
        {
            return m_OidService.SendQueryOid<uint, DirectAccessStruct>(directAccessOid);
        }

        internal WiFiDriverValueTypeDataResponse<uint> SendWriteDirectOid(WiFiDriverOid<DirectAccessStruct> directAccessOid)
        {
            return m_OidService.SendSetOid<uint, DirectAccessStruct>(directAccessOid);
        }

        #region Implementation of IDisposable

        public void Dispose()
        {
            // The empty using block calls Dispose on the OID service when the block ends. A null
            // service is skipped without an exception.
            using(m_OidService)
            {
            }
        }

        #endregion
    }
}

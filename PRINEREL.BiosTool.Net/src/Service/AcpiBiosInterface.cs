/*
 * Evaluates ACPI BIOS data through query OIDs sent to a Wi-Fi driver service. ReadTable fetches a
 * whole named table into a fixed-size buffer, and ReadDsmTable runs one DSM function and returns
 * its integer result. Both fill a request struct that holds a sentinel status and send it with
 * SendQueryOid. They throw a plain Exception if the response header reports failure or the
 * sentinel is still in place, so callers must catch around each call.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Text;
using WiFi.Core.Api.Service.Windows.Driver;
using WiFi.Core.Api.Service.Windows.Data;
using Prinerel.Data.Extensions;
using PRINEREL.BiosTool.Net.Data;

namespace PRINEREL.BiosTool.Net.Service
{
    internal class AcpiBiosInterface : IBiosInterface
    {
        /// <summary>
        /// Byte size used both as the BufferLength reported to the driver and as the length of the
        /// allocated Data array, so the two agree.
        /// </summary>
        private const uint MAX_WHOLE_TABLE_SIZE = 1648;
        private const uint BIOS_WHOLE_TABLE_READ_OID = 0xFF400227;
        private const uint BIOS_DSM_FUNCTION_READ_OID = 0xFF400229;

        private readonly IWindowsWiFiDriverService _oidService;

        internal AcpiBiosInterface(IWindowsWiFiDriverService oidService)
        {
            this._oidService = oidService;
        }

        /// <exception cref="Exception"></exception>
        public byte[] ReadTable(string tableName)
        {
            // Read whole table
            BiosTableDataInternal tableInternal = new BiosTableDataInternal();
            tableInternal.Status = 0xFFFFFFFF; // Invalid, prepare for error handling
            // Encoding.ASCII turns any non-ASCII character into '?', and no terminating zero byte
            // is added here.
            tableInternal.TableName = Encoding.ASCII.GetBytes(tableName);
            tableInternal.BufferLength = MAX_WHOLE_TABLE_SIZE;
            tableInternal.Data = new byte[MAX_WHOLE_TABLE_SIZE];
            WiFiDriverOid<BiosTableDataInternal> tableExtractOid = new WiFiDriverOid<BiosTableDataInternal>() { OidId = BIOS_WHOLE_TABLE_READ_OID, OidData = tableInternal };
            WiFiDriverRefTypeDataResponse<BiosTableDataInternal> tableDataResponse = _oidService.SendQueryOid<BiosTableDataInternal, BiosTableDataInternal>(tableExtractOid, tableInternal);
            if (!tableDataResponse.OidResponseHeader.Result)
                throw new Exception($"Error: couldn't read from driver, err: {tableDataResponse.OidResponseHeader.Result} ");
            // A Status still equal to the sentinel set above means no table was written, even when
            // the OID itself succeeded.
            if (tableInternal.Status == 0xFFFFFFFF)
                throw new Exception($"Error: couldn't read BIOS table from driver");
            return tableDataResponse.OidResponseData.Data;
        }

        /// <exception cref="Exception"></exception>
        public uint ReadDsmTable(Guid guid, uint revisionId, uint funcIndex, uint funcArgs)
        {
            BiosDsmFunctionData dsmFunctionData = new BiosDsmFunctionData()
            {
                Guid = guid.ToByteArray(),
                RevisionId = revisionId,
                FunctionIndex = funcIndex,
                FunctionArguments = funcArgs,
                ReturnValue = 0,
                AccessStatus = -1 // Prepare for error handling before send request to driver
            };
            WiFiDriverOid<BiosDsmFunctionData> dsmFunctionOid = new WiFiDriverOid<BiosDsmFunctionData>() { OidId = BIOS_DSM_FUNCTION_READ_OID, OidData = dsmFunctionData };
            WiFiDriverRefTypeDataResponse<BiosDsmFunctionData> responseData = _oidService.SendQueryOid<BiosDsmFunctionData, BiosDsmFunctionData>(dsmFunctionOid, dsmFunctionData);
            if (!responseData.OidResponseHeader.Result)
                throw new Exception($"Error: couldn't read from driver, err: {responseData.OidResponseHeader.Result} ");
            // An AccessStatus left at -1 is taken to mean the DSM function did not run; the thrown
            // message includes the function index.
            if (dsmFunctionData.AccessStatus == -1)
                throw new Exception($"Error: can not read DSM function {funcIndex} from driver");
            // Return the return value of the executed function
            return responseData.OidResponseData.ReturnValue;
        }
    }
}

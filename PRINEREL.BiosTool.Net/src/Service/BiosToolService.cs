/*
 * Exposes BIOS inspection as service endpoints. A JSON spec file is read from disk and parsed,
 * optionally narrowed to one table, and filled with live values read from ACPI methods, ACPI DSM
 * GUIDs and UEFI tables. It is then validated and formatted into a report. CLI-style endpoints
 * return a CliResponse whose ErrorCode is one of the ERR_CLI_* values, while the others wrap
 * results in OperationReturnDataGeneric. The SGOM endpoints instead load a validated SGOM table,
 * from UEFI or from a database file. OnServiceBind should run before the endpoints, because error
 * paths log through the bound context.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using PRINEREL.BiosTool.Net.Data;
using PRINEREL.BiosTool.Net.Data.CLI;
using Prinerel.Data.FileSystem;
using Prinerel.Data.Message.Generic;
using WtfPlugin.Net.Api.Service;
using WtfPlugin.Net.Api.Service.Attributes;
using WtfPlugin.Net.Api.Service.Context;

namespace PRINEREL.BiosTool.Net.Service
{
    [ServiceBinding("BiosToolService")]
    internal class BiosToolService : IWtfService
    {
        /// <summary>
        /// Codes placed in ErrorCode of responses: 0 for a report that validated, 1 for a missing
        /// input file, 16 for file access errors, and 17 for both validation failure and unexpected
        /// errors.
        /// </summary>
        internal static int ERR_CLI_SUCCESS = 0;
        internal static int ERR_CLI_BAD_CMD_FORMAT = 1;
        internal static int ERR_CLI_FILE_ACCESS = 16;
        internal static int ERR_CLI_TEST_FAIL = 17;
        internal static int ERR_CLI_RES_FILE_WRITE = 18;

        /// <summary>
        /// Report file name used in the temp directory when an output path is given as an empty
        /// string.
        /// </summary>
        private const string CNV_BIOS_REPORT_DEF_NAME = "CNVBiosReport.log";

        private readonly IBiosCliFormatter _BiosCliFormatter = null;
        private readonly IBiosDataExtractor _biosDataExtractor = null;
        private readonly IBiosSpecParser _biosSpecParser = null;
        private readonly IBiosValidator _biosValidator = null;
        private readonly ISgomBiosServices _sgomBiosService = null;
        private readonly IPrinerelFileSystemService _prinerelFileSystemService = null;
        /// <summary>
        /// Set only by OnServiceBind and null until then.
        /// </summary>
        private IServiceContext _serviceContext = null;

        /// <summary>
        /// Default wiring with concrete implementations; the other constructor takes a substitute
        /// for each collaborator.
        /// </summary>
        internal BiosToolService()
            : this(new BiosSpecParser(),
                   BiosDataExtractor.CreateNew(),
                   new BiosValidator(),
                   PrinerelFileSystemService.GetFileSystemService(),
                   new BiosCliFormatter(),
                   new SgomBiosServices())
        {
        }

        internal BiosToolService(IBiosSpecParser biosSpecParser, IBiosDataExtractor biosDataExtractor, IBiosValidator biosValidator,
                                 IPrinerelFileSystemService prinerelFileSystemService, IBiosCliFormatter biosCliFormatter, ISgomBiosServices sgomBiosService)
        {
            _biosSpecParser = biosSpecParser;
            _biosDataExtractor = biosDataExtractor;
            _biosValidator = biosValidator;
            _prinerelFileSystemService = prinerelFileSystemService; ;
            _BiosCliFormatter = biosCliFormatter;
            _sgomBiosService = sgomBiosService;
        }

        public void Dispose()
        {}

        public void OnServiceBind(IServiceContext serviceContext)
        {
            _serviceContext = serviceContext;
            // With no bound context, the null-conditional passes a null logger to the validator.
            _biosValidator.Init(_serviceContext?.Logger);
        }

        [ServiceEndPointUrlAttribute("GetSGOMTable")]
        public OperationReturnDataGeneric<SgomTable> GetSGOMTable(SgomTableParams _params)
        {
            // Starts as success, with a message chosen by source: a null or empty SgomDBFile means
            // the table comes from UEFI, otherwise from the database file.
            OperationReturnDataGeneric<SgomTable> returnSgomData = new OperationReturnDataGeneric<SgomTable>()
            {
                Result = true,
                ErrorCode = ERR_CLI_SUCCESS,
                Message = string.IsNullOrEmpty(_params.SgomDBFile) ? SgomBiosServices.SGOM_LOAD_UEFI_SUCCESS : SgomBiosServices.SGOM_LOAD_DB_SUCCESS
            };

            try
            {
                // The privilege call brackets the read, and the finally block turns it off again
                // even when loading throws.
                UefiBiosInterface.EnableDisablePrivilege("SeSystemEnvironmentPrivilege", true);
                returnSgomData.Data = _sgomBiosService.GetValidatedSGOMTableData(_params.SgomDBFile);

                // An invalid table is not a failed call: Result stays true and the data is still
                // returned, while only ErrorCode and Message report the test failure.
                if (returnSgomData.Data.IsValid == false)
                {
                    returnSgomData.ErrorCode = ERR_CLI_TEST_FAIL;
                    returnSgomData.Message = SgomBiosServices.SGOM_INVALID_DATA_ERROR;
                }
            }
            catch (Exception ex)
            {
                // Any exception marks the call failed, and the message names the failing source
                // using the same empty check as above.
                returnSgomData.Result = false;
                returnSgomData.ErrorCode = ERR_CLI_TEST_FAIL;
                returnSgomData.Message = string.IsNullOrEmpty(_params.SgomDBFile) ? SgomBiosServices.SGOM_LOAD_UEFI_ERROR: SgomBiosServices.SGOM_LOAD_DB_FILE_ERROR;
                _serviceContext.Logger.Error(ex.Message);
                _serviceContext.Logger.Error(returnSgomData.Message);
            }
            finally
            {
                UefiBiosInterface.EnableDisablePrivilege("SeSystemEnvironmentPrivilege", false);
            }
            return returnSgomData;
        }

        [ServiceEndPointUrlAttribute("GetSGOMTableCli")]
        internal CliResponse GetSGOMTableCli(SgomCliParams cliParams)
        {
            CliResponse sgomData = new CliResponse() { Result = true, ErrorCode = ERR_CLI_SUCCESS };

            try
            {
                UefiBiosInterface.EnableDisablePrivilege("SeSystemEnvironmentPrivilege", true);
                SgomTable sgomTable = _sgomBiosService.GetValidatedSGOMTableData(cliParams.SgomDBFile);
                // The table is formatted into Message whether valid or not; only ErrorCode tells
                // the two apart.
                sgomData.ErrorCode = sgomTable.IsValid ? ERR_CLI_SUCCESS : ERR_CLI_TEST_FAIL;
                sgomData.Message = _sgomBiosService.FormatSgomTable(sgomTable);
                // Returning here still runs the finally block, so the privilege is switched off
                // before the caller gets the result.
                return sgomData;
            }
            catch (Exception ex)
            {
                _serviceContext.Logger.Error($"Error reading UEFI table {_sgomBiosService.SGOM_UEFI_VAR_NAME}.");
                sgomData.Result = false;
                sgomData.Message = SgomBiosServices.SGOM_CLI_BIOS_TABLE_NOT_EXISTS_ERROR_MESSAGE;
                sgomData.ErrorCode = ERR_CLI_TEST_FAIL;

                (int, string) err = string.IsNullOrEmpty(cliParams.SgomDBFile) ? (ERR_CLI_TEST_FAIL, SgomBiosServices.SGOM_LOAD_UEFI_ERROR):
                                                                                 (ERR_CLI_FILE_ACCESS, SgomBiosServices.SGOM_LOAD_DB_FILE_ERROR);

                // These overwrite the generic code and message set above: UEFI failures report 17,
                // database-file failures report 16.
                sgomData.ErrorCode = err.Item1;
                sgomData.Message = err.Item2;
                _serviceContext.Logger.Error(ex.Message);
                _serviceContext.Logger.Error(sgomData.Message);
            }
            finally
            {
                UefiBiosInterface.EnableDisablePrivilege("SeSystemEnvironmentPrivilege", false);
            }

            return sgomData;
        }

        [ServiceEndPointUrlAttribute("ValidateConfig")]
        internal OperationReturnDataGeneric<ValidatedBiosConf> ValidateConfig(ValidateMessage msg)
        {
            OperationReturnDataGeneric<ValidatedBiosConf> retMessage = new OperationReturnDataGeneric<ValidatedBiosConf>() { Result = true };

            // Only an exact empty string is rejected here; a null SpecFile reaches Path.Combine,
            // whose ArgumentNullException is caught below as a generic validation error.
            if (msg.SpecFile == string.Empty)
            {
                _serviceContext.Logger.Error("Spec file path is empty.");
                retMessage.Result = false;
                retMessage.Message = "Spec file path is empty.";
                return retMessage;
            }

            try
            {
                // Path.Combine returns the second argument alone when it is rooted, so an absolute
                // spec path is used unchanged.
                string specFilePath = Path.Combine(_prinerelFileSystemService.GetPrinerelTempDirectory(), msg.SpecFile);
                // Parsing also fills live BIOS values, so validation sees current readings; the
                // default empty table name keeps the whole spec.
                BiosConf biosConf = ParseBiosConf(specFilePath);
                ValidatedBiosConf validatedBiosConf = _biosValidator.ValidateConfig(biosConf);
                retMessage.Data = validatedBiosConf;
            }
            catch (IOException ex)
            {
                // IOException is caught before Exception so unreadable or missing spec files get
                // their own message.
                _serviceContext.Logger.Error($"Error reading json file. {ex.Message}");
                retMessage.Result = false;
                retMessage.Message = "Error reading json file.";
            }
            catch (Exception ex)
            {
                _serviceContext.Logger.Error($"Error validating config. {ex.Message}");
                retMessage.Result = false;
                // Unlike the IO case, the exception text is appended to the returned message.
                retMessage.Message = "Error validating config." + ex.Message;
            }

            return retMessage;
        }

        [ServiceEndPointUrlAttribute("GenerateReport")]
        internal OperationReturnDataGeneric<string> GenerateReport(ValidateMessage msg)
        {
            OperationReturnDataGeneric<string> retMessage = new OperationReturnDataGeneric<string>() { Result = true };
            // An empty Verbose string is non-null, which GenerateCliReport treats as verbose on.
            CliParams cliParams = new CliParams
            {
                InputFile = Path.Combine(_prinerelFileSystemService.GetPrinerelTempDirectory(), msg.SpecFile),
                Verbose = ""
            };
            CliResponse response = ValidateTable(cliParams);

            // A test failure (17) still counts as a report, returned in Data with Result true.
            // Because unexpected errors in GenerateCliReport also use 17, their short error text
            // lands in Data too; only 1 and 16 mark the call failed.
            if (response.ErrorCode != ERR_CLI_SUCCESS && response.ErrorCode != ERR_CLI_TEST_FAIL)
            {
                _serviceContext.Logger.Error($"Error generating report:  {response.ErrorCode}");
                retMessage.Result = false;
                retMessage.Message = response.Message;
                return retMessage;
            }

            retMessage.Data = response.Message;
            return retMessage;
        }

        [ServiceEndPointUrlAttribute("GetTable")]
        internal CliResponse GetTable(CliParams cliParams)
        {
            // Any non-null Verbose switches verbose formatting on, so this always yields a verbose
            // report without validation details.
            cliParams.Verbose = "";
            return GenerateCliReport(cliParams, false);
        }

        [ServiceEndPointUrlAttribute("ValidateTable")]
        internal CliResponse ValidateTable(CliParams cliParams)
        {
            // Verbose is left as the caller sent it; null gives the terse format.
            return GenerateCliReport(cliParams, true);
        }

        private CliResponse GenerateCliReport(CliParams cliParams, bool showValidationInfo)
        {
            CliResponse retMessage = new CliResponse() { Result = true };
            // Result stays true on every path of this method; callers read the outcome from
            // ErrorCode.
            if (cliParams.InputFile == null)
            {
                _serviceContext.Logger.Error("Error: wrong input file.");
                retMessage.Message = "Error: wrong input file.";
                retMessage.ErrorCode = ERR_CLI_BAD_CMD_FORMAT;
                return retMessage;
            }

            string fullInputFilePath = cliParams.InputFile;
            // Relative paths resolve against the temp directory, e.g. "spec.json" becomes that
            // directory plus "spec.json"; rooted paths are used as given.
            if (!Path.IsPathRooted(cliParams.InputFile))
                fullInputFilePath = Path.Combine(_prinerelFileSystemService.GetPrinerelTempDirectory(), cliParams.InputFile);

            try
            {
                BiosConf biosConf = ParseBiosConf(fullInputFilePath, cliParams.TableName);
                ValidatedBiosConf validatedBiosConf = _biosValidator.ValidateConfig(biosConf);
                bool isVerbose = cliParams.Verbose == null ? false : true;
                string reportInfo = _BiosCliFormatter.FormatValidatedConf(validatedBiosConf, isVerbose, showValidationInfo);
                // The report is written before ErrorCode is set, so a write IOException yields 16
                // even when validation passed.
                if (cliParams.OutputFile != null)
                    WriteToFile(cliParams.OutputFile, reportInfo);

                retMessage.ErrorCode = validatedBiosConf.Valid ? ERR_CLI_SUCCESS : ERR_CLI_TEST_FAIL;
                retMessage.Message = reportInfo;
            }
            catch (IOException ex)
            {
                _serviceContext.Logger.Error($"Error Writing/Reading from file. {ex.Message}");
                retMessage.Message = "Error Writing/Reading from file.";
                retMessage.ErrorCode = ERR_CLI_FILE_ACCESS;
                return retMessage;
            }
            catch (Exception ex)
            {
                _serviceContext.Logger.Error($"Error generating report. {ex.Message}");
                retMessage.Message = "Error generating report.";
                retMessage.ErrorCode = ERR_CLI_TEST_FAIL;
                return retMessage;
            }
            return retMessage;
        }

        private void WriteToFile(string outputFilePath, string data)
        {
            // Any() on a string checks for at least one character; an empty path falls back to
            // CNVBiosReport.log in the temp directory.
            if (!outputFilePath.Any())
                outputFilePath = Path.Combine(_prinerelFileSystemService.GetPrinerelTempDirectory(), CNV_BIOS_REPORT_DEF_NAME);

            // StreamWriter creates or overwrites the file, and disposing it flushes the text.
            using (StreamWriter sw = new StreamWriter(outputFilePath))
            {
                sw.Write(data);
            }
        }

        /// <summary>
        /// Mutates biosConf in place: each table receives its current revision and the values read
        /// from the BIOS.
        /// </summary>
        private void ExtractData(BiosConf biosConf)
        {
            IEnumerable<AcpiCore> acpiLst = biosConf.ACPI;

            foreach (AcpiCore acpiGrp in acpiLst)
            {
                IEnumerable<ACPITable> entryLst = acpiGrp.Tables;
                foreach (ACPITable entry in entryLst)
                {
                    string entryType = entry.Type;
                    // Entries are dispatched by their Type string; entries of any other type are
                    // left untouched.
                    if (entryType == "ACPI_METHOD")
                    {
                        ACPIMethod entryBis = (ACPIMethod)entry;
                        try
                        {
                            // The first value read is the revision number and the rest are field
                            // values for that revision. If GetRevision finds no matching revision,
                            // the fields stay unset. Errors are logged per table so one unreadable
                            // method does not stop the others.
                            List<uint> readLst = _biosDataExtractor.ReadAcpiTable(entryBis.Name);
                            entryBis.CurrentRevision = readLst[0];
                            AcpiTableRevision revision = entryBis.GetRevision(entryBis.CurrentRevision);
                            revision?.SetFields(readLst.Skip(1));
                        }
                        catch (Exception ex)
                        {
                            _serviceContext.Logger.Error($"Error reading BIOS table {entryBis.Name}. {ex.Message}");
                        }
                    }
                    else if (entryType == "ACPI_DSM")
                    {
                        ACPIDsm entryBis = (ACPIDsm)entry;
                        foreach (DSMGuid guid in entryBis.Guids)
                        {
                            // Exceptions from this read are not caught here and reach the calling
                            // endpoint's handler.
                            uint[] funcLst = _biosDataExtractor.ReadAcpiDsmTable(guid.Guid, guid.GetMandatoryRev());
                            // A first element of uint.MaxValue is treated as no result, and the
                            // revision keeps its spec values.
                            if (funcLst[0] != uint.MaxValue)
                            {
                                // Only the first revision equal to the mandatory revision receives
                                // the function list.
                                var revisions = guid.Revisions.Where(rev => rev.Revision == guid.GetMandatoryRev());
                                if (revisions.Any())
                                    revisions.First().SetFunctions(funcLst);
                            }
                        }
                    }
                }
            }

            // The privilege is toggled only when UEFI tables exist; ReadUefiTables catches
            // per-table errors, so the disable call runs after its reads complete.
            if (biosConf.UEFI.Any())
            {
                UefiBiosInterface.EnableDisablePrivilege("SeSystemEnvironmentPrivilege", true);
                ReadUefiTables(biosConf.UEFI);
                UefiBiosInterface.EnableDisablePrivilege("SeSystemEnvironmentPrivilege", false);
            }
        }

        private void ReadUefiTables(IEnumerable<UEFITable> uefiTables)
        {
            foreach (UEFITable uefiTable in uefiTables)
            {
                try
                {
                    // Same layout as ACPI methods: revision first, then field values, and each
                    // failure is logged without stopping the loop.
                    List<uint> readLst = _biosDataExtractor.ReadUefiTable(uefiTable, uefiTable.GUID);
                    uefiTable.CurrentRevision = readLst[0];
                    AcpiTableRevision revision = uefiTable.GetRevision(uefiTable.CurrentRevision);
                    revision?.SetFields(readLst.Skip(1));
                }
                catch (Exception ex)
                {
                    _serviceContext.Logger.Error("Error reading UEFI table " + uefiTable.Name + ": " + ex.Message + ".");
                }
            }
        }

        /// <summary>
        /// The table filter runs before ExtractData, so only the selected table is read from the
        /// BIOS.
        /// </summary>
        private BiosConf ParseBiosConf(string confFilePath, string tableName = "")
        {
            using (StreamReader sr = new StreamReader(confFilePath))
            {
                string jsonText = sr.ReadToEnd();
                BiosConf biosConf = _biosSpecParser.ParseSpecFile(jsonText);

                // The default empty name keeps every table.
                if (tableName != string.Empty)
                    biosConf = BiosConf.ExtractTable(biosConf, tableName);

                ExtractData(biosConf);
                return biosConf;
            }
        }
    }
}

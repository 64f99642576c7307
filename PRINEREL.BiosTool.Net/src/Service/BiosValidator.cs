/*
 * Checks a parsed BIOS configuration and builds a JSON report of it out of Newtonsoft JObject and
 * JArray nodes. ValidateConfig walks each ACPI core's tables and each UEFI table, hands each one
 * to a validator for its kind, and ANDs the returned flags into the report's Valid. The validators
 * for ACPI methods and UEFI tables use the mandatory revision when it equals the current one, and
 * otherwise the current revision. ValidateFields then checks the chosen revision's field values
 * recursively and attaches Error or Warning text. Init must run first, because every validator
 * writes to the logger it stores.
 */
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;
using PRINEREL.BiosTool.Net.Data;
using WtfPlugin.Net.Api.Service;
using WtfPlugin.Net.Api.Service.Logger;

namespace PRINEREL.BiosTool.Net.Service
{
    internal class BiosValidator : IBiosValidator
    {
        /// <summary>
        /// Stays null until Init sets it, so calling ValidateConfig before Init ends in a
        /// NullReferenceException at the first Debug or Error call.
        /// </summary>
        private ILogger m_logger = null;

        /// <summary>
        /// Key written into each report node to record its pass or fail result. ValidateAcpiMethod
        /// also reads it back to get its return value.
        /// </summary>
        private const string IS_VALID_FIELD = "isValid";
        /// <summary>
        /// Value of TableField.Type that marks a nested group of fields, which ValidateFields
        /// validates recursively instead of checking a value.
        /// </summary>
        private const string COLLECTION_FIELD = "Collection";

        // Use invalid uint value to identify meaning of not existing variable
        private const uint INVALID_REVISION = 0xFFFFFFFF;

        public void Init(ILogger logger) {
            m_logger = logger;
        }

        /// <summary>
        /// Builds the report tree in place: the JArrays are attached to validConf before they are
        /// filled, so tables added in the loops below show up in the result. Because bool &amp;=
        /// evaluates its right side every time, every table is still validated and reported after
        /// one fails. Valid ends false if any single table fails.
        /// </summary>
        public ValidatedBiosConf ValidateConfig(BiosConf biosConf) {
            var acpiValidated = new JArray();
            var uefiValidated = new JArray();

            var isValid = true;

            var validConf = new ValidatedBiosConf {
                FileVersion = biosConf.FileVersion,
                SchemaVersion = biosConf.SchemaVersion,
                ACPI = acpiValidated,
                UEFI = uefiValidated
            };

            // A core object is added even when none of its tables produce output, so every ACPI
            // core appears in the report, possibly with an empty Tables array.
            foreach (var acpiCore in biosConf.ACPI) {
                var coreTables = new JArray();
                var coreObj = new JObject {
                    ["Core"] = acpiCore.Core,
                    ["Tables"] = coreTables
                };
                foreach (var acpiTable in acpiCore.Tables) {
                    JObject tableObj = null;
                    // Dispatch is by the Type string, and the casts assume the runtime class
                    // agrees with it. A table of any other type leaves tableObj null, so it is
                    // left out of the report and does not change isValid.
                    if (acpiTable.Type == "ACPI_METHOD") {
                        var acpiMethod = (ACPIMethod)acpiTable;
                        isValid &= ValidateAcpiMethod(acpiMethod, out tableObj);
                    }
                    else if (acpiTable.Type == "ACPI_DSM") {
                        var acpiDsm = (ACPIDsm)acpiTable;
                        isValid &= ValidateAcpiDsm(acpiDsm, out tableObj);
                    }

                    // A null node means the table was skipped, either as an optional table that
                    // does not exist or as an unknown type, so nothing is added to the report.
                    if (tableObj != null) coreTables.Add(tableObj);
                }
                acpiValidated.Add(coreObj);
            }

            foreach (var uefiTable in biosConf.UEFI) {
                isValid &= ValidateUefiTable(uefiTable, out var tableObj);
                if (tableObj != null) uefiValidated.Add(tableObj);
            }

            validConf.Valid = isValid;
            return validConf;
        }

        /// <summary>
        /// Returns true with no node for an optional table whose revision is the not-existing
        /// marker. When the mandatory revision matches, the result comes from its fields. Otherwise
        /// the node gets Error or Warning text and the result comes from the current revision's
        /// fields. The result stays false if that revision cannot be found, and isValid is then
        /// never written.
        /// </summary>
        private bool ValidateUefiTable(UEFITable uefiTable, out JObject tableJObject) {
            var result = false;

            if (!uefiTable.IsMandatory() && uefiTable.CurrentRevision == INVALID_REVISION) {
                tableJObject = null;
                return true;
            }

            var uefiTableRet = new JObject {
                ["Name"] = uefiTable.Name,
                ["GUID"] = uefiTable.GUID,
                ["Description"] = uefiTable.Description,
            };

            var mandatoryRev = uefiTable.GetMandatoryRevision();
            // When GetMandatoryRevision returns null, the lifted comparison is null ==
            // CurrentRevision, which is false for any uint. Tables without a mandatory revision
            // therefore always fall through to the checks below.
            if (mandatoryRev?.Revision == uefiTable.CurrentRevision)
            {
                m_logger.Debug($"Mandatory revision {mandatoryRev.Revision} meet current {uefiTable.CurrentRevision}");
                //Mandatory revision meet current
                result = ValidateFields(mandatoryRev.Fields, out var fields);

                // Add to output node
                var revision = new JObject
                {
                    ["Revision"] = mandatoryRev.Revision,
                    ["Name"] = mandatoryRev.Name,
                    ["Description"] = mandatoryRev.Description,
                    ["Fields"] = fields,
                };
                uefiTableRet["Revisions"] = new JArray(revision);
                uefiTableRet[IS_VALID_FIELD] = result;
                tableJObject = uefiTableRet;
                return result;
            }
            // Reached only when the mandatory revision did not match. A mandatory table gets an
            // Error here, does not look at its current revision's fields, and so returns false.
            if (uefiTable.IsMandatory() || uefiTable.CurrentRevision == INVALID_REVISION)
            {
                m_logger.Debug("Mandatory table not found: " + uefiTable.Name);
                uefiTableRet["Error"] = GetErrorMsgOrDef(uefiTable.Error,
                        $"Error! UEFI Variable {uefiTable.GUID} {uefiTable.Name} not exist or used unsupported revision or out of scope value.");
            }
            else
            {
                // An optional table that still defines a mandatory revision, for example mandatory
                // 2 against current 3, gets an Error. One without any mandatory revision gets only
                // a Warning. Either way its current revision is validated below and decides the
                // result.
                if (mandatoryRev != null && mandatoryRev?.Revision != uefiTable.CurrentRevision){
                    m_logger.Debug($"No mandatory revision selected: {uefiTable.Name}, current revision: {uefiTable.CurrentRevision}");
                    uefiTableRet["Error"] = GetErrorMsgOrDef(uefiTable.Error,
                        $"Error! UEFI Variable {uefiTable.GUID} {uefiTable.Name} not Exist or Invalid Revision.");
                }
                else {
                    m_logger.Debug($"No mandatory revision selected: {uefiTable.Name}, current revision: {uefiTable.CurrentRevision}");
                    uefiTableRet["Warning"] = GetWarningMsgOrDef(uefiTable.Warning,
                        "Warning! UEFI $" + uefiTable.Name + " not Exist or Invalid Revision");
                }

                var currentRevision = uefiTable.GetRevision(uefiTable.CurrentRevision);
                if (currentRevision != null)
                {
                    result = ValidateFields(currentRevision.Fields, out var fields);

                    // Add to output node
                    var revision = new JObject
                    {
                        ["Revision"] = currentRevision.Revision,
                        ["Name"] = currentRevision.Name,
                        ["Description"] = currentRevision.Description,
                        ["Fields"] = fields
                    };
                    uefiTableRet["Revisions"] = new JArray(revision);
                    uefiTableRet[IS_VALID_FIELD] = result;
                }
                else
                {
                    m_logger.Debug($"Cannot read current revision {uefiTable.CurrentRevision} from json file");
                }
            }


            tableJObject = uefiTableRet;
            return result;

        }

        /// <summary>
        /// Follows the same decision path as ValidateUefiTable, but builds the node before the skip
        /// check and reports CurrentRevision directly in it.
        /// </summary>
        private bool ValidateAcpiMethod(ACPIMethod acpiMethod, out JObject tableJObject) {
            var acpiMethodRet = new JObject();

            // skip validation if acpi method does not exist and is not mandatory
            if (!acpiMethod.IsMandatory() && acpiMethod.CurrentRevision == INVALID_REVISION) {
                tableJObject = null;
                return true;
            }

            var mandatoryRev = acpiMethod.GetMandatoryRev();
            acpiMethodRet["Name"] = acpiMethod.Name;
            acpiMethodRet["CurrentRevision"] = acpiMethod.CurrentRevision;
            // Pre-sets the flag so the cast in the final return always finds a value, even on
            // paths that never validate fields. Those paths therefore return false.
            acpiMethodRet[IS_VALID_FIELD] = false;

            m_logger.Debug("ValidateAcpiMethod " + acpiMethod.Name);

            // A matching mandatory revision, or a valid current revision of an optional method,
            // makes this method return true, apart from the skip above.
            if (mandatoryRev?.Revision == acpiMethod.CurrentRevision) //Mandatory revision meet current
            {
               m_logger.Debug($"Mandatory revision meet current {acpiMethod.CurrentRevision}");
               //Mandatory revision meet current
               var revisionRet = new JObject();
               var fieldsRet = new JArray();
               var result = ValidateFields(mandatoryRev.Fields, out fieldsRet);

               // Add to output node
               revisionRet["Revision"] = mandatoryRev.Revision;
               revisionRet["Name"] = mandatoryRev.Name;
               revisionRet["Description"] = mandatoryRev.Description;
               revisionRet["Fields"] = fieldsRet;
               acpiMethodRet["Revisions"] = new JArray(revisionRet);

               tableJObject = acpiMethodRet;

               acpiMethodRet[IS_VALID_FIELD] = result;
               return result;
            }
            m_logger.Debug($"Mandatory revision does not meet current {acpiMethod.CurrentRevision}");

            // As in the UEFI path, a mandatory method whose mandatory revision does not match gets
            // only an Error. Its flag stays false, and its current revision is not examined.
            if (acpiMethod.IsMandatory() || acpiMethod.CurrentRevision == INVALID_REVISION){
                m_logger.Debug("Mandatory table not found: " + acpiMethod.Name);

                acpiMethodRet["Error"] = GetErrorMsgOrDef(acpiMethod.Error, "Error! Table $" + acpiMethod.Name + " not Exist or Invalid Revision");
            }
            else {
                if (mandatoryRev != null && mandatoryRev?.Revision != acpiMethod.CurrentRevision){
                    m_logger.Debug($"Mandatory revision not found: {acpiMethod.Name}, revision: {mandatoryRev?.Revision}, current revision: {acpiMethod.CurrentRevision}");
                    acpiMethodRet["Error"] = GetErrorMsgOrDef(acpiMethod.Error, "Error! Revision $" + acpiMethod.Name + " not Exist or Invalid Revision");
                }
                else {
                    m_logger.Debug($"No mandatory revision selected: {acpiMethod.Name}, current revision: {acpiMethod.CurrentRevision}");
                    acpiMethodRet["Warning"] = GetWarningMsgOrDef(acpiMethod.Warning, "Warning! Revision $" + acpiMethod.Name + " not Exist or Invalid Revision");
                }

                // Validates the current revision whatever message was attached above. If the
                // current revision's fields all pass, an optional method with an Error text can
                // still report isValid true.
                var currentRevision = acpiMethod.GetRevision(acpiMethod.CurrentRevision);
                if (currentRevision != null) {
                    var revisionRet = new JObject();
                    var result = ValidateFields(currentRevision.Fields, out var fieldsRet);
                    acpiMethodRet[IS_VALID_FIELD] = result;
                    revisionRet["Revision"] = currentRevision.Revision;
                    revisionRet["Name"] = currentRevision.Name;
                    revisionRet["Description"] = currentRevision.Description;
                    revisionRet["Fields"] = fieldsRet;
                    acpiMethodRet["Revisions"] = new JArray(revisionRet);
                }
                else {
                    m_logger.Debug($"Cannot read current revision {acpiMethod.CurrentRevision} from json file");
                }
            }

            tableJObject = acpiMethodRet;
            // Whenever the mandatory revision does not match the current one, the method returns
            // the isValid value recorded in the report, which follows the current revision's fields.
            return (bool)acpiMethodRet[IS_VALID_FIELD];
        }

        /// <summary>
        /// Builds one output object per field, keeping the input order. A collection's result is
        /// ANDed into the parent's, so one bad leaf at any depth fails the whole revision. An empty
        /// field list gives an empty array and true.
        /// </summary>
        private bool ValidateFields(IEnumerable<TableField> tableFields, out JArray validatedFields)
        {
            var fieldsRet = new JArray();
            var result = true;
            foreach (var field in tableFields)
            {
                var fieldRet = new JObject();
                fieldRet["Name"] = field.Name;
                fieldRet["Description"] = field.Description;

                // Any field whose Type is not the collection marker is treated as a value field,
                // and the cast assumes its runtime class is TableValueField.
                if (field.Type == COLLECTION_FIELD)
                {
                    var validatedCollection = new JArray();
                    var collectionField = (TableCollectionField)field;
                    result &= ValidateFields(collectionField.Fields, out validatedCollection);
                    fieldRet["Fields"] = validatedCollection;
                }
                else
                {
                    var tableValueField = (TableValueField)field;
                    
                    fieldRet["Name"] = tableValueField.Name;
                    fieldRet["Description"] = tableValueField.Description;
                    fieldRet["Value"] = tableValueField.Value;
                    
                    // A failing value does not stop the loop, so every remaining field is still
                    // reported with its own Error.
                    if (!tableValueField.IsValid())
                    {
                        fieldRet["Error"] = GetErrorMsgOrDef(tableValueField.Error,
                            "Error: $" + tableValueField.Name + " set out of scope.");
                        result = false;
                    }
                }

                fieldsRet.Add(fieldRet);
            }

            validatedFields = fieldsRet;
            return result;
        }

        /// <summary>
        /// Any() on a string counts its characters, so null or "" falls back to the generic text. A
        /// whitespace-only message such as " " counts as present and is returned unchanged.
        /// </summary>
        private static string GetErrorMsgOrDef(string errorMsg, string genericError)
        {
            if (errorMsg == null || !errorMsg.Any())
                return genericError;

            return errorMsg;
        }
        /// <summary>
        /// Same fallback rule as GetErrorMsgOrDef, applied to warning text.
        /// </summary>
        private static string GetWarningMsgOrDef(string wariningMsg, string genericError)
        {
            if (wariningMsg == null || !wariningMsg.Any())
                return genericError;

            return wariningMsg;
        }

        /// <summary>
        /// Validates each DSM GUID against the revision that GetMandatoryRev names and returns true
        /// only if no GUID or function failed. Unlike the other validators it never skips and
        /// always returns a node.
        /// </summary>
        private bool ValidateAcpiDsm(ACPIDsm dsmGuids, out JObject dsm) {

            m_logger.Debug("ValidateAcpiDsm " + dsmGuids.Name);

            var result = true;
            var dsmFunc = new JArray();

            var retValue = new JObject {
                ["Type"] = dsmGuids.Type,
                ["Name"] = dsmGuids.Name != string.Empty ? dsmGuids.Name : dsmGuids.Type,
                ["Guids"] = dsmFunc
            };

            foreach (var dsmGuid in dsmGuids.Guids) {

                var guidRet = new JObject {
                    ["Guid"] = dsmGuid.Guid,
                    ["Name"] = dsmGuid.Name,
                    ["Description"] = dsmGuid.Description
                };

                var mandatoryRev = dsmGuid.GetMandatoryRev();
                // The revision looked up here is the mandatory one, not a current revision read
                // from elsewhere, even though the variable is named currentRevision.
                var currentRevision = dsmGuid.GetRevision(mandatoryRev);

                m_logger.Debug($"Mandatory rev is {mandatoryRev}");


                var currentRevisionRet = new JArray();

                // The null-conditional reads let a missing revision still produce a revision
                // object, with null Revision, Name and Description and an empty Functions array.
                var revision = new JObject
                {
                    ["Revision"] = currentRevision?.Revision,
                    ["Name"] = currentRevision?.Name,
                    ["Description"] = currentRevision?.Description,
                    ["Functions"] = currentRevisionRet
                };

                // Only the first function gates the whole GUID. If it fails, the other functions
                // are not listed. First() throws on an empty sequence, so any revision found must
                // have at least one function.
                if (currentRevision == null || !currentRevision.Functions.First().IsValid())
                {
                    m_logger.Debug($"Mandatory rev is null: {currentRevision == null}");

                    if(currentRevision != null)
                        m_logger.Debug($"Function 0 is valid: { currentRevision.Functions.First().IsValid()}, Value: {currentRevision.Functions.First().Value}"); 

                    // A missing optional GUID gets only a Warning and leaves result true, although
                    // both cases are logged at Error level.
                    if (dsmGuid.IsMandatory())
                    {
                        guidRet["Error"] = GetErrorMsgOrDef(dsmGuid.Error, $"Error! DSM ‘GUID’ ${dsmGuid.Guid} Rev ${dsmGuid.GetMandatoryRev()} not Exist.");
                        m_logger.Error(guidRet["Error"].ToString());
                        result = false;
                    }
                    else
                    {
                        guidRet["Warning"] = GetWarningMsgOrDef(dsmGuid.Warning, $"Warning! DSM ‘GUID’ ${dsmGuid.Guid} Rev ${dsmGuid.GetMandatoryRev()} not Exist.");
                        m_logger.Error(guidRet["Warning"].ToString());
                    }

                    guidRet["Revisions"] = new JArray(revision);
                    dsmFunc.Add(guidRet);
                    continue;
                }

                // Every function is checked, and any invalid one sets result to false, including a
                // non-mandatory one. Mandatory status only decides whether Error or Warning text
                // is attached.
                foreach (var function in currentRevision.Functions)
                {
                    var functionRet = new JObject
                    {
                        ["Function"] = function.Function,
                        ["Name"] = function.Name,
                        ["Value"] = function.Value,
                        ["Description"] = function.Description
                    };

                    m_logger.Debug("Validate " + function.Name);

                    if (!function.IsValid())
                    {

                        result = false;
                        m_logger.Debug($"Function {function.Name} is not valid. Value {function.Value}");
                        if (function.IsMandatory())
                            functionRet["Error"] = GetErrorMsgOrDef(function.Error,
                                "Error! Function " + function.Function + " not exist or return unsupported value!");
                        else
                            functionRet["Warning"] = GetWarningMsgOrDef(function.Warning,
                                "Warning! Function " + function.Function + " not exist or return unsupported value!");
                    }
                    else
                    {
                        m_logger.Debug("Function " + function.Name + " is valid");
                    }

                    // currentRevisionRet is already inside the revision object, so functions added
                    // here appear in the GUID's Revisions output without any further step.
                    currentRevisionRet.Add(functionRet);

                }

                guidRet["Revisions"] = new JArray(revision);
                dsmFunc.Add(guidRet);
            }

            retValue[IS_VALID_FIELD] = result;
            dsm = retValue;
            return result;
        }
    }
}

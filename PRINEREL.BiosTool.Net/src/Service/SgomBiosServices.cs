/*
 * Holds a 677-field table: a revision followed by one WGDS value per two-letter code AA..ZZ. The
 * table is read either from a UEFI firmware variable, decoded nibble by nibble, or from a JSON
 * file of country entries. GetValidatedSGOMTableData reads the chosen source and, when a file is
 * named, also reads the firmware copy for comparison. ValidateSGOMTableData then names each entry
 * from an ISO 3166 list, marks invalid values and records file-versus-firmware differences, and
 * FormatSgomTable turns that validated table into brace-delimited text with an error section.
 * Every step relies on field k standing for code index k − 1, split into letters by index / 26 and
 * index % 26.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using PRINEREL.BiosTool.Net.Data;
using static PRINEREL.BiosTool.Net.Service.IUefiBiosInterface;

namespace PRINEREL.BiosTool.Net.Service
{
    /// <summary>
    /// Manages SGOM BIOS UEFI Interface
    /// </summary>
    class SgomBiosServices : ISgomBiosServices
    {
        internal const string SGOM_CLI_INVALID_VALUE_ERROR_MESSAGE = "Error! Test failed, validate the values in the BIOS";
        internal const string SGOM_CLI_BIOS_TABLE_NOT_EXISTS_ERROR_MESSAGE = "BIOS table not exist";
        internal const string SGOM_LOAD_UEFI_SUCCESS = "SGOM successfully loaded from BIOS";
        internal const string SGOM_LOAD_DB_SUCCESS = "SGOM successfully loaded from DB";
        internal const string SGOM_LOAD_DB_FILE_ERROR = "Error! Unsupported SGOM PRINEREL format file. Pleas compare to the default File";
        internal const string SGOM_INVALID_DATA_ERROR = "Error! Invalid data. The SGOM allowed to set WGDS Entries from 0 to 8. Please make sure that set correctly your UEFI Variable Data";
        internal const string SGOM_MISMATCH_ERROR = @"Error! Mismatched Data between JSON file and BIOS.
      Please make sure that set correctly your UEFI Variable Data or the JSON file.
      B – for BIOS value
      J – for JSON value";
        internal const string SGOM_WGDS_TYPE = "WGDS";
        /// <summary>
        /// The triple braces put literal braces around the GUID in the message; both static
        /// properties are expression-bodied, so they already have values while this field is
        /// initialized.
        /// </summary>
        internal static readonly string SGOM_LOAD_UEFI_ERROR = $"Error! Failed to read the SGOM Data UEFI variable '{_SGOM_UEFI_VAR_NAME}' with GUID '{{{_SGOM_UEFI_GUID}}}', please make sure that set correctly";
        /// <summary>
        /// 26 × 26 = 676 entries, one per code AA..ZZ, plus the revision gives 677 fields.
        /// </summary>
        internal static readonly int SGOM_BIOS_TABLE_SIZE = 1 + LETTERS.Length * LETTERS.Length;// revision + fields

        public string SGOM_UEFI_VAR_NAME => _SGOM_UEFI_VAR_NAME;
        public string SGOM_UEFI_GUID => _SGOM_UEFI_GUID;

        private static string _SGOM_UEFI_VAR_NAME => "UefiCnvWlanSarGeoOffsetMapping";
        private static string _SGOM_UEFI_GUID => "92DAAF2F-C02B-455B-B2EC-F5A3594F4AEA";

        private const string LETTERS = "ABCDEFGHIJKLMNOPQRSTUVWXYZ";
        private const string ISO3166_COUNTRIES_JSON_FILE = "ISO3166-1.alpha2.json";
        private readonly IUefiBiosInterface m_UefiBiosInterface;

        /// <summary>
        /// Wires a real firmware reader and the service returned by GetFileSystemService into the
        /// public constructor.
        /// </summary>
        internal SgomBiosServices() : this(new UefiBiosInterface(), Prinerel.Data.FileSystem.PrinerelFileSystemService.GetFileSystemService()) { }

        private readonly Prinerel.Data.FileSystem.IPrinerelFileSystemService _prinerelFileSystemService = null;

        /// <summary>
        /// Constructor that allows specification of a IUefiBiosInterface, used for unit testing, 
        /// the default constructor should always be used for production.
        /// </summary>
        public SgomBiosServices(IUefiBiosInterface uefiBiosInterface, Prinerel.Data.FileSystem.IPrinerelFileSystemService prinerelFileSystemService)
        {
            m_UefiBiosInterface = uefiBiosInterface;
            _prinerelFileSystemService = prinerelFileSystemService;
        }

        /// <summary>
        /// Builds the template every reader starts from: field 0 is the UINT8 revision preset to 1,
        /// and fields 1..676 are WGDS entries preset to 0, in code order AA, AB, ..., ZZ.
        /// </summary>
        public SgomTable CreateSgomTableConfiguration(string source = "BIOS") => new SgomTable()
        {
            Source = source,
            CurrentRevision = 1,
            Fields = new[] { new SgomTableField() { Name = "Revision", Type = "UINT8", Value = 1 } }.Concat(Enumerable.Range(1, SGOM_BIOS_TABLE_SIZE - 1).Select(_ => new SgomTableField() { Name = "SGOM_WGDS_ENTRY", Type = SGOM_WGDS_TYPE, Value = 0 }))
        };

        string ISgomBiosServices.GetCountryCodeByIndex(uint index)
        {
            return GetCountryCodeByIndex(index);
        }
        /// <summary>
        /// Maps 0..675 to a code by base-26 digits: 27 gives first = 27 / 26 = 1 ('B') and second =
        /// 27 % 26 = 1 ('B'), so "BB". An index of 676 or more makes the first digit 26, and
        /// indexing LETTERS then throws.
        /// </summary>
        internal static string GetCountryCodeByIndex(uint index)
        {
            int j = (int)index;
            int first = j / LETTERS.Length;
            int second = j % LETTERS.Length;
            return $"{LETTERS[first]}{LETTERS[second]}";
        }

        int ISgomBiosServices.GetCountryCodeIndex(string code)
        {
            return GetCountryCodeIndex(code);
        }

        /// <summary>
        /// Inverse of GetCountryCodeByIndex: "BB" → 1 × 26 + 1 = 27. Only the first two characters
        /// are read, and each must be an upper-case A–Z letter for the result to lie in 0..675.
        /// </summary>
        internal static int GetCountryCodeIndex(string code)
        {
            return (LETTERS.IndexOf(code[0]) * LETTERS.Length) + LETTERS.IndexOf(code[1]);
        }

        /// <summary>
        /// Without a file, the BIOS table is validated on its own. With a file, the file table is
        /// the primary data and a second BIOS read supplies the comparison values, so the firmware
        /// variable must be readable in both cases.
        /// </summary>
        public SgomTable GetValidatedSGOMTableData(string sgomDBFile = null) => ValidateSGOMTableData(ExtractSgomTableData(sgomDBFile), string.IsNullOrEmpty(sgomDBFile) ? null : ExtractSgomTableData(null));

        private SgomTable ExtractSgomTableData(string sgomDBFile = null)
        {
            // Relative file names are resolved against the PRINEREL temp directory.
            if (!string.IsNullOrEmpty(sgomDBFile) && !System.IO.Path.IsPathRooted(sgomDBFile)) sgomDBFile = System.IO.Path.Combine(_prinerelFileSystemService.GetPrinerelTempDirectory(), sgomDBFile);
            // A null or empty name selects the firmware variable; otherwise the absolute path is
            // read as JSON.
            SgomTable sgomTable =
                string.IsNullOrEmpty(sgomDBFile) ? ReadSgomDBTableFromBios() : ReadSgomDBTableFromFile(sgomDBFile);
            // Source becomes JSON on both paths, replacing the BIOS label that
            // ReadSgomDBTableFromBios set.
            sgomTable.Source = "JSON";
            return sgomTable;
        }

        public SgomTable ReadSgomDBTableFromBios()
        {
            var sgomTable = CreateSgomTableConfiguration("BIOS");

            // The requested size comes from the template table; the reader can return fewer bytes
            // than requested.
            byte[] data = m_UefiBiosInterface.ReadVariable(_SGOM_UEFI_VAR_NAME, new Guid(_SGOM_UEFI_GUID), sgomTable.SizeInBytes);

            SetBiosValues(sgomTable, data);
            // Field 0 was already decoded from this same first byte, because the first field
            // starts at bit 0 and is not WGDS.
            sgomTable.CurrentRevision = data[0];

            return sgomTable;
        }
        public SgomTable ReadSgomDBTableFromFile(string sgomDBFile)
        {
            // The file is parsed and checked by IsValidSgomDBFile before any values are placed.
            var sgomFileDB = JsonConvert.DeserializeObject<SGOMFileDB>(System.IO.File.ReadAllText(sgomDBFile));
            if (!IsValidSgomDBFile(sgomFileDB)) throw new Exception("SGOM DB file is invalid.");

            var sgomTable = CreateSgomTableConfiguration("JSON");

            // Builds a byte image in table order. Byte 0 is SchemaVersion. For field k (k ≥ 1),
            // the lambda index is k − 1, so the lookup code is GetCountryCodeByIndex(k − 1). For
            // example, a "BB" entry with WGDSValue 3 lands at field 28. Codes absent from the file
            // give 0, and with duplicate codes Find takes the first. A missing or empty country
            // list gives an empty array.
            var data = 
                sgomFileDB is not null &&
                sgomFileDB.Countries is not null &&
                sgomFileDB.Countries.Any() ?
                new List<byte>() { (byte)sgomFileDB.SchemaVersion }
                .Concat(sgomTable.Fields.Skip(1).Select((c, i) => (byte)(sgomFileDB.Countries.Find(entry => entry.CountryCode == GetCountryCodeByIndex((uint)i))?.WGDSValue ?? 0)))
                .ToList() : new List<byte>();

            SetFileValues(sgomTable, data.ToArray());
            // The revision follows the file's SchemaVersion, not the template's 1.
            sgomTable.CurrentRevision = sgomFileDB.SchemaVersion;

            return sgomTable;
        }

        /// <summary>
        /// Accepts the file when every entry passes three tests: its name contains a match of the
        /// pattern, its code is exactly two characters equal to their upper-case form, and its
        /// WGDSValue is at most 8. An empty list passes, because All over no elements is true.
        /// </summary>
        private bool IsValidSgomDBFile(SGOMFileDB sgomFileDB)
        {
            var options = RegexOptions.ExplicitCapture | RegexOptions.IgnoreCase | RegexOptions.Singleline;
            // Needs a letter, then any run of letters, spaces, commas, periods, apostrophes,
            // parentheses or hyphens, ending in a letter, period or closing parenthesis.
            // IgnoreCase also allows lower case, and because the pattern is unanchored, a matching
            // run anywhere in the name is enough.
            Regex validCountryName = new("([A-Z][A-Z,.'()\\s-]*[A-Z.)])", options);
            return sgomFileDB.Countries.All(entry =>
            {
                return validCountryName.IsMatch(entry.Name) && entry.CountryCode.Length == 2 && entry.CountryCode == entry.CountryCode.ToUpper() && !(entry.WGDSValue > 8);
            });
        }

        /// <summary>
        /// Tracks in size the bits used by earlier fields, through each field's Size. The byte
        /// index is size / 8, and a field that starts on a byte boundary is a low nibble. A WGDS
        /// field takes the low four bits on a boundary and the high four bits otherwise; any other
        /// type takes the whole byte. For example, if the revision uses 8 bits and each WGDS entry
        /// 4, entry 1 starts at bit 8 (low nibble of byte 1) and entry 2 at bit 12 (high nibble of
        /// byte 1).
        /// </summary>
        private static void SetBiosValues(SgomTable sgomTable, byte[] data)
        {
            byte fourBitMask = 0X0F;
            List<int> fields = new();
            double size = 0;

            foreach (var field in sgomTable.Fields)
            {
                int bytePosition = (int)Math.Floor(size / 8);
                bool isLowNibble = size % 8 == 0;
                var val = field.Type switch
                {
                    SGOM_WGDS_TYPE => isLowNibble ? data[bytePosition] & fourBitMask : data[bytePosition] >> 4,
                    _ => (int)data[bytePosition]
                };
                fields.Add(val);
                size += (int)field.Size;
            }

            // Fields are rebuilt rather than changed in place, keeping name and type and replacing
            // only the value.
            sgomTable.Fields = sgomTable.Fields.Select((f, i) => new SgomTableField() { Name = f.Name, Type = f.Type, Value = fields.ElementAt(i) }).ToArray();
        }
        private static void SetFileValues(SgomTable sgomTable, byte[] data)
        {
            // Copies byte i into field i one to one, with no nibble packing, so data needs at
            // least as many bytes as there are fields or ElementAt throws.
            sgomTable.Fields = sgomTable.Fields.Select((f, i) => new SgomTableField() { Name = f.Name, Type = f.Type, Value = data.ElementAt(i) }).ToArray();
        }

        /// <summary>
        /// Returns a new table in which field 0 passes through unchanged. Each entry field is named
        /// by its code and described by the country name when the code appears in the ISO 3166 list
        /// next to the executable; otherwise both are empty. Differences from the comparison table
        /// are recorded only for listed codes, and IsValid decides the out-of-scope error.
        /// </summary>
        internal SgomTable ValidateSGOMTableData(SgomTable tableData, SgomTable tableDataCompare)
        {
            string executableLocation = System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);
            var iso3166CountriesJson = System.IO.File.ReadAllText(System.IO.Path.Combine(executableLocation, ISO3166_COUNTRIES_JSON_FILE));
            // A file holding JSON null gives an empty dictionary, so no entry gets a name,
            // description or compare warning.
            var ISO3166Countries = JsonConvert.DeserializeObject<Dictionary<string, string>>(iso3166CountriesJson) ?? new Dictionary<string, string>();

            var compareToTableFields = tableDataCompare?.Fields.ToArray();
            var compareMismatch = false;

            var sgomTable = CreateSgomTableConfiguration(tableData.Source);

            sgomTable.Fields = tableData
                .Fields
                .Select((f, i) => {
                    var sf = new SgomTableField() { Name = f.Name, Type = f.Type, Value = f.Value };
                    if (i > 0)
                    {
                        // Field i holds code index i − 1, because field 0 is the revision.
                        var countryCode = GetCountryCodeByIndex((uint)i - 1);
                        var isValid = ISO3166Countries.ContainsKey(countryCode);

                        sf.Name = isValid ? countryCode : ""; //--  Get the county foe current code from its index   
                        sf.Description = isValid ? ISO3166Countries[countryCode] : "";

                        // Fields are matched by position, so the comparison table must have the
                        // same order and at least as many fields.
                        if (null != compareToTableFields && isValid && sf.Value != compareToTableFields[i].Value)
                        {
                            sf.ComparedValue = compareToTableFields[i].Value;
                            sf.Warning = "Compare mismatch";
                            compareMismatch = true;
                        }
                        if (!sf.IsValid) sf.Error = "SGOM_WGDS_ENTRY is out of scope";
                    }
                    return sf;
                })
                .ToArray();
            // The flag is set inside the Select lambda, and ToArray above has already run it for
            // every field, so the flag is complete at this point.
            if (compareMismatch) sgomTable.Warning = SGOM_MISMATCH_ERROR;
            return sgomTable;
        }
        /// <summary>
        /// Renders a 26 × 26 grid: a header of A..Z, then one row per first letter whose cells hold
        /// the values for codes with that first letter. For example, row B, column C holds "BC"
        /// (index 28). When the table is invalid, or compare is true, an error grid follows with as
        /// many rows as the longer list of invalid fields or compare mismatches.
        /// </summary>
        public string FormatSgomTable(SgomTable validatedSgomTable, bool compare = false)
        {
            uint[] sgomValues = validatedSgomTable.Fields.Select(f => (uint)f.Value).Skip(1).ToArray();

            // Produces "{   A  B ... Z}"; braces mark row boundaries in the returned text.
            string letters = LETTERS.Aggregate("{ ", (acc, letter) => $"{acc}  {letter}") + "}";
            string rows = LETTERS
                .Select((c, i) => $"{{{c}   " + string.Join("  ", LETTERS.Select((_, j) => $"{sgomValues[(i * LETTERS.Length) + j]}")) + "}")
                .Aggregate(letters, (previous, row) => previous += row);
            //--  Compare
            var compareMismatch = compare ? validatedSgomTable.Fields.Skip(1).Select((e, i) => (e, i)).Where(e => e.e.Warning == "Compare mismatch").Select(e => (GetCountryCodeByIndex((uint)e.i), (uint)e.e.ComparedValue, (uint)e.e.Value)).ToArray() : null;

            //--  Errors
            if (!validatedSgomTable.IsValid || compareMismatch is not null)
            {
                // These indexes count field 0 as well, which is why GetCountryCodeByIndex(index −
                // 1) turns them back into codes. With compare true, the mismatch list is an array
                // even when empty, so this section appears whenever comparison is requested.
                int[] sgomCLIErrorIndexes = validatedSgomTable.Fields.Select((field, index) => (field, index)).Where(e => !e.field.IsValid).Select(e => e.index).ToArray();

                int cliErrors = sgomCLIErrorIndexes != null ? sgomCLIErrorIndexes.Length : 0;
                int compareErrors = compareMismatch != null ? compareMismatch.Length : 0;

                // Row 0 is the heading, followed by enough rows for the longer list. For example,
                // 2 invalid fields and 5 mismatches give 6 rows, and the value column is empty
                // from row 3 on.
                var len = 1 + (cliErrors < compareErrors ? compareErrors : cliErrors);
                (string row, string value, string compare)[] indexArray = new (string, string, string)[len];
                indexArray[0] = ("Validation Type", "Basic Validation", "SGOM PRINEREL file Validation");
                for (int i = 0; i < len - 1; i++)
                {
                    string row = "";
                    string value = "";
                    string compareValue = "";
                    // Only the first data row carries the label.
                    if (i == 0 && sgomCLIErrorIndexes?.Length >= 0) row = "Report Error view in CLI";
                    if (i + 1 <= sgomCLIErrorIndexes?.Length)
                    {
                        var index = sgomCLIErrorIndexes[i];
                        string countryCode = GetCountryCodeByIndex((uint)index - 1);
                        value = $"{countryCode}: {validatedSgomTable.Fields.ElementAt(index).Value}";
                    }

                    lock (this)
                    {
                        // B shows ComparedValue (the BIOS copy when a file is primary) and J the
                        // table's own value, matching the legend in SGOM_MISMATCH_ERROR.
                        if (compareMismatch != null && i + 1 <= compareMismatch?.Length)
                            compareValue = $"{compareMismatch[i].Item1}: B={compareMismatch[i].Item2} vs. J={compareMismatch[i].Item3}";

                    }

                    indexArray[i + 1] = (row, value, compareValue);
                }
                const int columnWidth = 30;
                // Each row becomes "{" plus three cells centered to 30 characters, and rows are
                // joined by "}". Center pads but never shortens, so longer text widens its cell.
                var err = string.Join("}", indexArray.ToList().Select(row => "{" + row.Item1.Center(columnWidth) + row.Item2.Center(columnWidth) + row.Item3.Center(columnWidth)).ToArray()) ?? "";
                // The grid and the error rows are joined by "}}}", and the result gets one more
                // pair of outer braces below.
                rows = rows + "}}}" + err;
            }
            return "{" + rows + "}";
        }    
    }
}

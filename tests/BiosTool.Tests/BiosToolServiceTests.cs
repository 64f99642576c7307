using System;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using PRINEREL.BiosTool.Net.Service;
using Xunit;

namespace BiosTool.Tests
{
    /// <summary>
    /// The BiosToolService endpoints through the running host, reading the shipped spec and SGOM DB
    /// files and the methods, _DSM functions and UEFI variables of the stand-ins' device files.
    /// </summary>
    public class BiosToolServiceTests : IClassFixture<BiosHost>
    {
        /// <summary>
        /// One host is shared by every test in the class. A test that rewrites the device files
        /// must put them back.
        /// </summary>
        private readonly BiosHost m_Host;

        public BiosToolServiceTests(BiosHost host) => m_Host = host;

        [Fact]
        public void GetTableReadsOneMethodWithAllItsPackagesIntoTheDefaultReportFile()
        {
            // An empty "of" makes the service write CNVBiosReport.log in the temp directory, and
            // the last assertion reads that file.
            var answer = m_Host.CallService("GetTable", "{\"tn\":\"SPLC\",\"f\":\"BiosSpec.json\",\"of\":\"\"}");

            Assert.Equal(0, (int)answer["errorCode"]);
            var report = (string)answer["message"];
            Assert.Contains("Domain2        0x7", report);
            // 0x3A98 is 15000, the value of the second SPLC package.
            Assert.Contains("PowerLimit2    0x3A98", report);
            Assert.DoesNotContain("WRDS", report);
            Assert.Equal(report, File.ReadAllText(Path.Combine(m_Host.TempDirectory, "CNVBiosReport.log")));
        }

        [Fact]
        public void ValidateTableMarksAValueOutOfScopeAndShowsTheValidBlocksOnlyWhenVerbose()
        {
            // A scope of [0, 10000] puts the 15000 of the second SPLC package outside it.
            var spec = WriteSpec("OutOfScope.json", s => s.SelectToken("ACPI[0].Tables[1].Revisions[0].Fields[3].Scope").Replace(JArray.Parse("[[0, 10000]]")));
            var output = Path.Combine(m_Host.Folder, "report.txt");

            var answer = m_Host.CallService("ValidateTable", new JObject { ["f"] = spec, ["of"] = output }.ToString());

            Assert.Equal(17, (int)answer["errorCode"]);
            var report = (string)answer["message"];
            Assert.Contains("PowerLimit2    0x3A98 - Error: Error: $PowerLimit2 set out of scope.", report);
            // ChainA_2400 is the WRDS value 100 (0x64). Valid blocks appear only when "v" is
            // present, whatever its value.
            Assert.DoesNotContain("ChainA_2400", report);
            Assert.Equal(report, File.ReadAllText(output));
            var verbose = m_Host.CallService("ValidateTable", new JObject { ["f"] = spec, ["v"] = "" }.ToString());
            Assert.Contains("ChainA_2400    0x64", (string)verbose["message"]);
        }

        [Fact]
        public void ValidateConfigGivesTheValidatedTreeOfEveryTable()
        {
            var answer = m_Host.CallService("ValidateConfig", "{\"specFile\":\"BiosSpec.json\"}");

            Assert.True((bool)answer["Result"], answer.ToString());
            var tree = answer["Data"];
            Assert.True((bool)tree["isValid"]);
            var wrds = tree.SelectToken("ACPI[0].Tables[0]");
            Assert.Equal("WRDS revision 0", (string)wrds.SelectToken("Revisions[0].Name"));
            // 120 is the fourth value of the WRDS package.
            Assert.Equal(120, (int)wrds.SelectToken("Revisions[0].Fields[2].Fields[1].Value"));
            // These are the values the device file gives for _DSM functions 0, 1 and 2.
            Assert.Equal(new[] { 7, 1, 2 }, tree.SelectToken("ACPI[0].Tables[2].Guids[0].Revisions[0].Functions").Select(f => (int)f["Value"]));
            Assert.Equal(0x5553, (int)tree.SelectToken("UEFI[0].Revisions[0].Fields[0].Value"));
        }

        /// <summary>
        /// A mandatory revision the method doesn't report, an optional method the driver doesn't
        /// know, a mandatory _DSM function out of scope and a mandatory UEFI variable that is missing.
        /// </summary>
        [Fact]
        public void ValidateConfigAppliesTheRulesOfRevisionsMandatoryTablesAndFunctions()
        {
            var spec = WriteSpec("Rules.json", s =>
            {
                // The device reports WRDS as revision 0, so requiring revision 1 leaves the
                // mandatory revision unmatched.
                s.SelectToken("ACPI[0].Tables[0].Revisions[0].Revision").Replace(1);
                // EWRD has no line in the device file. The expected table list below shows it is
                // dropped, not reported.
                var missing = (JObject)s.SelectToken("ACPI[0].Tables[1]").DeepClone();
                missing["Name"] = "EWRD";
                ((JArray)s.SelectToken("ACPI[0].Tables")).Add(missing);
                // Function 1 returns 1, which a scope of only 0 excludes.
                s.SelectToken("ACPI[0].Tables[2].GUIDS[0].Revisions[0].Functions[1].Scope").Replace(new JArray(0));
                // uefi-variables.txt has no variable of this name.
                s.SelectToken("UEFI[0].Name").Replace("UefiCnvWlanNone");
            });

            var tree = m_Host.CallService("ValidateConfig", new JObject { ["specFile"] = spec }.ToString())["Data"];

            Assert.False((bool)tree["isValid"]);
            var tables = tree.SelectToken("ACPI[0].Tables");
            Assert.Equal(new[] { "WRDS", "SPLC", "WiFi DSM" }, tables.Select(t => (string)t["Name"]));
            Assert.Equal("Error! Table $WRDS not Exist or Invalid Revision", (string)tables[0]["Error"]);
            Assert.Null(tables[0]["Revisions"]);
            Assert.True((bool)tables[1]["isValid"]);
            var functions = tables[2].SelectToken("Guids[0].Revisions[0].Functions");
            Assert.False((bool)tables[2]["isValid"]);
            Assert.Null(functions[0]["Error"]);
            Assert.Equal("Error! Function 1 not exist or return unsupported value!", (string)functions[1]["Error"]);
            Assert.StartsWith("Error! UEFI Variable", (string)tree.SelectToken("UEFI[0].Error"));
        }

        /// <summary>
        /// An optional method whose revision is not mandatory gets a warning, and its valid fields
        /// keep the whole configuration valid.
        /// </summary>
        [Fact]
        public void ValidateConfigKeepsAnOptionalMethodWithValidFieldsValid()
        {
            var spec = WriteSpec("OptionalRevision.json", s => s.SelectToken("ACPI[0].Tables[1].Revisions[0].IsMandatory").Replace("N"));

            var tree = m_Host.CallService("ValidateConfig", new JObject { ["specFile"] = spec }.ToString())["Data"];

            var splc = tree.SelectToken("ACPI[0].Tables[1]");
            Assert.Equal("Warning! Revision $SPLC not Exist or Invalid Revision", (string)splc["Warning"]);
            Assert.True((bool)splc["isValid"]);
            Assert.True((bool)tree["isValid"]);
        }

        [Fact]
        public void GenerateReportGivesTheValidatedTableAsText()
        {
            var answer = m_Host.CallService("GenerateReport", "{\"specFile\":\"BiosSpec.json\"}");

            Assert.True((bool)answer["Result"]);
            Assert.Contains("UefiCnvWlanWRDD - Regulatory domain country code", (string)answer["Data"]);
            Assert.Contains("MCC            0x5553", (string)answer["Data"]);
        }

        [Fact]
        public void GetSgomTableComparesTheDbFileWithTheBiosAndChecksTheBiosEntries()
        {
            try
            {
                // US becomes 4 against the DB's 1, and FR gets 9, which its scope rejects.
                m_Host.WriteUefiVariables(new[] { ("DE", 2), ("JP", 3), ("US", 4), ("FR", 9) });

                var fromDb = m_Host.CallService("GetSGOMTable", "{\"sgomDBFile\":\"SgomDB.json\"}");
                Assert.Equal(0, (int)fromDb["ErrorCode"]);
                Assert.Equal("SGOM successfully loaded from DB", (string)fromDb["Message"]);
                var us = fromDb["Data"]["fields"].Single(f => (string)f["name"] == "US");
                // "value" comes from the DB file and "comparedValue" from the BIOS.
                Assert.Equal((1, 4, "Compare mismatch"), ((int)us["value"], (int)us["comparedValue"], (string)us["warning"]));
                Assert.StartsWith("Error! Mismatched Data", (string)fromDb["Data"]["warning"]);

                // Without a DB file, the table is read from the BIOS alone and its entries are
                // checked against their scope.
                var fromBios = m_Host.CallService("GetSGOMTable", "{}");
                Assert.Equal(17, (int)fromBios["ErrorCode"]);
                Assert.StartsWith("Error! Invalid data.", (string)fromBios["Message"]);
                var fr = fromBios["Data"]["fields"].Single(f => (string)f["name"] == "FR");
                Assert.Equal((9, "France", "SGOM_WGDS_ENTRY is out of scope"), ((int)fr["value"], (string)fr["description"], (string)fr["error"]));
            }
            finally
            {
                // This restores the constructor's entries so later tests on the shared host see
                // the same SGOM.
                m_Host.WriteUefiVariables(new[] { ("DE", 2), ("JP", 3), ("US", 1) });
            }
        }

        [Fact]
        public void GetSgomTableCliGivesTheCountryGrid()
        {
            var answer = m_Host.CallService("GetSGOMTableCli", "{\"f\":\"SgomDB.json\"}");

            Assert.Equal(0, (int)answer["errorCode"]);
            // The row for first letter U has 26 columns, and only column S (index 18) holds the
            // DB's value 1 for US.
            var usRow = "{U   " + string.Join("  ", Enumerable.Range(0, 26).Select(j => j == 'S' - 'A' ? "1" : "0")) + "}";
            Assert.Contains(usRow, (string)answer["message"]);
        }

        [Fact]
        public void AMissingOrMalformedFileGivesTheServiceErrorCodes()
        {
            // The file parses as JSON but has an empty ACPI list, so report generation fails with
            // code 17 rather than 16.
            File.WriteAllText(Path.Combine(m_Host.TempDirectory, "Malformed.json"), "{\"FileVersion\":\"1.0\",\"ACPI\":[]}");

            Assert.Equal(16, (int)m_Host.CallService("ValidateTable", "{\"f\":\"NoSuchSpec.json\"}")["errorCode"]);
            var malformed = m_Host.CallService("GetTable", "{\"f\":\"Malformed.json\"}");
            Assert.Equal((17, "Error generating report."), ((int)malformed["errorCode"], (string)malformed["message"]));
            // A body with no "f" gives error code 1.
            Assert.Equal(1, (int)m_Host.CallService("GetTable", "{}")["errorCode"]);
            var config = m_Host.CallService("ValidateConfig", "{\"specFile\":\"NoSuchSpec.json\"}");
            Assert.Equal((false, "Error reading json file."), ((bool)config["Result"], (string)config["Message"]));
            var sgom = m_Host.CallService("GetSGOMTableCli", "{\"f\":\"NoSuchDb.json\"}");
            Assert.Equal((16, "Error! Unsupported SGOM PRINEREL format file. Pleas compare to the default File"), ((int)sgom["errorCode"], (string)sgom["message"]));
        }

        /// <summary>
        /// A scope lists single values and inclusive [min, max] ranges.
        /// </summary>
        [Fact]
        public void AValueIsInScopeWhenItEqualsAListedValueOrLiesInARange()
        {
            var scope = new BiosFieldScope(JArray.Parse("[7, [10, 20]]"));

            Assert.True(scope.IsInScope(7));
            Assert.True(scope.IsInScope(10));
            Assert.True(scope.IsInScope(20));
            Assert.False(scope.IsInScope(8));
            // 8 and 9 lie between the single value 7 and the range 10–20, so neither is in scope.
            Assert.False(scope.IsInScope(9));
            Assert.False(scope.IsInScope(21));
        }

        [Fact]
        public void AVariableNameInTheScopeMatchesNoValueAndLeavesTheOthersChecked()
        {
            // A string entry never matches, and the numeric entries are still checked.
            var scope = new BiosFieldScope(JArray.Parse("[\"Var\", 7]"));

            Assert.True(scope.IsInScope(7));
            Assert.False(scope.IsInScope(8));
        }

        /// <summary>
        /// Each spec starts again from the shipped BiosSpec.json, so changes never build up between
        /// tests. The service is given only the file name, which it resolves in the temp directory.
        /// </summary>
        private string WriteSpec(string name, Action<JObject> change)
        {
            var spec = JObject.Parse(File.ReadAllText(Path.Combine(m_Host.TempDirectory, "BiosSpec.json")));
            change(spec);
            File.WriteAllText(Path.Combine(m_Host.TempDirectory, name), spec.ToString());
            return name;
        }
    }
}

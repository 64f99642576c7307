using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Dorvadex.DebugData.Parser.Core.Api.Data.File;
using Dorvadex.DebugData.Parser.Core.Api.Factory;
using Dorvadex.DebugData.Parser.Core.Api.Parsers.Data.Fw;
using Dorvadex.DebugData.Parser.Core.Api.Parsers.Directory.Data;
using Xunit;

namespace DebugDataParser.Tests
{
    /// <summary>
    /// The parser core (023) as 005 drives it: contexts of a folder, each parsed and disposed.
    /// </summary>
    public sealed class DataParserEngineTests : IDisposable
    {
        /// <summary>
        /// xUnit makes an instance per test, so each test gets its own root, removed in Dispose.
        /// </summary>
        private readonly DirectoryInfo m_Root = Directory.CreateTempSubdirectory("dorvadex");
        private readonly FwParsingData m_FwParsingData;

        public DataParserEngineTests()
        {
            // The DevTrace folder holds trace.yaml; top traces are parsed only when it is passed
            // as top data.
            var devTrace = m_Root.CreateSubdirectory("devtrace");
            File.WriteAllText(Path.Combine(devTrace.FullName, "trace.yaml"), DebugData.DevTrace);
            m_FwParsingData = new FwParsingData { DevTraceDirectoryInfo = devTrace };
        }

        public void Dispose() => m_Root.Delete(true);

        private DirectoryInfo Folder(string name, params string[] files)
        {
            var folder = m_Root.CreateSubdirectory(name);
            DebugData.WriteFiles(folder.FullName, files);
            return folder;
        }

        /// <summary>
        /// Returns each context's identifier with its file results.
        /// </summary>
        private static List<(long id, List<IFileParsingResult> results)> Parse(DirectoryInfo folder, FwParsingData topFwParsingData)
        {
            var contexts = new DebugDataParserFactory().GetDebugDataDirectoryContexts(new DirectoryParsingData
            {
                DataDirectoryInfo = folder,
                TopFwParsingData = topFwParsingData
            });
            return contexts.Select(context =>
            {
                // The results are listed inside the using, so they are read before the context is
                // disposed.
                using (context)
                    return (context.ContextIdentifier, context.DataDirectoryParser.ParseDebugData().FilesParsingResults.ToList());
            }).ToList();
        }

        [Fact]
        public void EachFileKindGoesToItsParserAndTopTracesOnlyWithTopData()
        {
            // notes.txt has no parser and gives no result: five files, four outputs.
            var files = new[] { DebugData.DumpName, "trace.etl", "system.evtx", "top.bin", "notes.txt" };
            var all = Folder("all", files);
            var wifiOnly = Folder("wifi", files);

            var parsed = Parse(all, m_FwParsingData);
            var parsedWifiOnly = Parse(wifiOnly, null);

            var results = parsed.SelectMany(p => p.results).ToList();
            Assert.All(results, result => Assert.True(result.HasPassed, result.Message));
            Assert.Equal(new[]
            {
                Path.Combine(all.FullName, DebugData.DumpOutputFolder),
                Path.Combine(all.FullName, DebugData.EtlOutputFolder),
                Path.Combine(all.FullName, "top"),
                Path.Combine(all.FullName, "system.txt"),
            }.OrderBy(p => p), results.Select(r => r.FilePath).OrderBy(p => p));
            // The dump's "mem" region is written as its own listing.
            Assert.True(File.Exists(Path.Combine(all.FullName, DebugData.DumpOutputFolder, "mem.lst")));
            Assert.True(File.Exists(Path.Combine(all.FullName, "top", "top_top_trace.txt")));
            // The event log table now ends with its count, and the UMAC rows name each link once.
            var table = File.ReadAllLines(Path.Combine(all.FullName, "system.txt"));
            Assert.Equal("Total Event Count 2", table.Last());
            Assert.Single(table, line => line.EndsWith("BranchLink1"));
            // Each event's title and its text rows are written as well.
            Assert.Contains("Time , Source , Id (5001) , NdisOutOfResource", table);
            Assert.Single(table, line => line.EndsWith("NETwNB64 , 5001 , UcodeLoadFailureOutOfResource ,"));

            // Without top data the trace stays unparsed; each dump keeps its time as its identifier.
            Assert.Equal(3, parsedWifiOnly.Count);
            Assert.False(Directory.Exists(Path.Combine(wifiOnly.FullName, "top")));
            // The dump's time comes from its name (006 is milliseconds) and the other from the
            // .etl record's timestamp.
            foreach (var dumpTime in new[] { new DateTime(2024, 1, 2, 3, 4, 5, 6), new DateTime(2024, 5, 6, 7, 8, 9) })
            {
                Assert.Contains(dumpTime.Ticks, parsed.Select(p => p.id));
                Assert.Contains(dumpTime.Ticks, parsedWifiOnly.Select(p => p.id));
            }
        }

        [Fact]
        public void AFailingFileGivesItsOwnFailedResultAndAFolderWithoutDebugDataThrows()
        {
            var folder = Folder("broken", "system.evtx", "top.bin");
            // Dump magic, then a region whose length is negative.
            File.WriteAllBytes(Path.Combine(folder.FullName, "bad.dump"), new byte[] { 0x59, 0x4F, 0x59, 0x57, 0, 0, 0, 0, 9, 0, 0, 0, 0xFF, 0xFF, 0xFF, 0xFF });
            // An empty DevTrace folder makes the top trace fail while the other files still parse.
            var noDevTrace = new FwParsingData { DevTraceDirectoryInfo = m_Root.CreateSubdirectory("empty") };

            var results = Parse(folder, noDevTrace).SelectMany(p => p.results).ToList();

            // Three results: the bad dump and the top trace fail, the event log passes; one
            // failure does not stop the rest.
            Assert.Equal(3, results.Count);
            Assert.Contains(results, r => !r.HasPassed && r.Message.Contains("bad.dump"));
            Assert.Contains(results, r => !r.HasPassed && r.Message.Contains("No dev trace file"));
            Assert.Contains(results, r => r.HasPassed && r.FilePath == Path.Combine(folder.FullName, "system.txt"));
            // A folder with nothing to parse throws instead of giving an empty list.
            Assert.Throws<FileNotFoundException>(() => Parse(Folder("none", "notes.txt", "top.bin"), null));
        }
    }
}

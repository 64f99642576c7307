using System;
using System.Collections.Generic;
using System.Formats.Tar;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using Artifactory.Core.API.Factory;
using Artifactory.Core.API.Service.Data.Bt;
using Artifactory.Core.API.Service.Data.WiFi;
using Artifactory.Stub;
using Xunit;

namespace Artifactory.Tests
{
    /// <summary>
    /// Runs 001 through its factory against the stand-in server on a free loopback port; the
    /// artifacts are made by each test in a temporary folder.
    /// </summary>
    public sealed class ArtifactoryServiceTests : IDisposable
    {
        /// <summary>
        /// Forty lower-case hex digits; the tests change its case to check how each service
        /// searches.
        /// </summary>
        private const string Sha1 = "0123456789abcdef0123456789abcdef01234567";
        private const string WiFiRepository = "wcd-binaries-local";
        private const string FseqRepository = "dorvadex_pcpl-fseq-dev-il-local";
        private const string BtRepository = "ibt-binaries-ba-local";

        /// <summary>
        /// A fresh folder for each test instance, so no test sees another's artifacts; Dispose
        /// deletes it.
        /// </summary>
        private readonly string m_Root = Path.Combine(Path.GetTempPath(), "artifactory-tests-" + Guid.NewGuid().ToString("N"));
        private readonly string m_Repositories;
        private readonly string m_Destination;
        private readonly ArtifactoryServer m_Server;

        public ArtifactoryServiceTests()
        {
            m_Repositories = Directory.CreateDirectory(Path.Combine(m_Root, "server")).FullName;
            m_Destination = Directory.CreateDirectory(Path.Combine(m_Root, "dest")).FullName;
            m_Server = new ArtifactoryServer(m_Repositories, FreePort());
            m_Server.Start();
            // The services find the server through ARTIFACTORY_URL; Dispose clears it again.
            Environment.SetEnvironmentVariable("ARTIFACTORY_URL", m_Server.BaseUrl);
        }

        public void Dispose()
        {
            m_Server.Dispose();
            Environment.SetEnvironmentVariable("ARTIFACTORY_URL", null);
            Directory.Delete(m_Root, true);
        }

        [Fact]
        public void WiFiDownloadUnpacksTheChosenFileKinds()
        {
            // The hardware and phy tokens with their steps, joined by dashes in the order WiFiData
            // gives them.
            var hw = "hw1-B0-phy1-C0";
            // Each tarball carries FW_SHA1 as a property, and the search matches the build by that
            // property.
            AddTarGz(WiFiRepository, $"b/{hw}/upload_official_pack_DEV_TRACE_ALL_DBG_FILES/trace.tgz", "FW_SHA1=" + Sha1, "inc/trace.h", "trace.yaml");
            AddTarGz(WiFiRepository, $"b/{hw}/upload_official_pack_ELF_ALL_DBG_FILE/elf.tgz", "FW_SHA1=" + Sha1, "fw.elf");
            var service = ArtifactoryServiceFactory.CreateNew().GetWifiArtifactoryService();
            // The SHA1 is searched lower-case, whatever case it is given in.
            var data = WiFiData(Sha1.ToUpper());

            var result = service.DownLoadArtifacts(data);

            Assert.True(result.HasPassed, result.ErrorMessage);
            // The folder is named from the hardware string and the SHA1 as it was given,
            // upper-case here, even though the search used lower case.
            Assert.Equal(Path.Combine(m_Destination, hw + "_" + Sha1.ToUpper()), result.DownLoadDirectory.FullName);
            // Entries are flattened, so inc/trace.h lands at the top of the folder.
            Assert.Equal(new[] { "fw.elf", "trace.h", "trace.yaml" }, FileNames(result.DownLoadDirectory));

            // The same folder is reused, and fw.elf from the first call is gone afterwards, so a
            // download replaces what was there.
            data.UseElfFiles = false;
            result = service.DownLoadArtifacts(data);
            Assert.True(result.HasPassed, result.ErrorMessage);
            Assert.Equal(new[] { "trace.h", "trace.yaml" }, FileNames(result.DownLoadDirectory));

            data.UseHFiles = false;
            data.UseYamlFile = false;
            result = service.DownLoadArtifacts(data);
            Assert.False(result.HasPassed);
            Assert.Equal("Could not download any artifacts, filter list id empty", result.ErrorMessage);
        }

        [Fact]
        public void FseqDownloadUsesItsRepositoryAndFailsWhenItIsEmpty()
        {
            // The Wi-Fi repository is created too, so the failure below comes from the empty Fseq
            // repository, not from a missing one.
            Directory.CreateDirectory(Path.Combine(m_Repositories, WiFiRepository));
            Directory.CreateDirectory(Path.Combine(m_Repositories, FseqRepository));
            var factory = ArtifactoryServiceFactory.CreateNew();

            var result = factory.GetFseqArtifactoryService().DownLoadArtifacts(WiFiData(Sha1));

            Assert.False(result.HasPassed);
            // The message text is asserted exactly, wording included.
            Assert.Equal($"Could locate any artifacts for sha1 {Sha1} and hw hw1-B0-phy1-C0", result.ErrorMessage);

            // Fseq artifacts come from their own repository and the PROTOCOL pack folder.
            AddTarGz(FseqRepository, "f/hw1-B0-phy1-C0/upload_official_pack_DEV_TRACE_PROTOCOL_ALL_DBG_FILES/fseq.tgz", "FW_SHA1=" + Sha1, "fseq.yaml");
            result = factory.GetFseqArtifactoryService().DownLoadArtifacts(WiFiData(Sha1));

            Assert.True(result.HasPassed, result.ErrorMessage);
            Assert.Equal(new[] { "fseq.yaml" }, FileNames(result.DownLoadDirectory));
        }

        [Fact]
        public void BtDownloadTakesSlimDevTraceFilesElseTheOneZip()
        {
            // Differs only in its first four digits, so the slim files and the zip belong to
            // different builds.
            var slimSha1 = "aaaa" + Sha1.Substring(4);
            // The commit id is searched upper-case.
            foreach (var name in new[] { "trace.h", "fw.axf", "log.bin" })
            {
                AddFile(BtRepository, "s/Layout/E/X1/dev_trace/" + name, "COMMITID=" + slimSha1.ToUpper(), new byte[] { 1 });
            }

            // Only t.h comes out: readme.txt is outside dev_trace, and m.mem is left out as well.
            AddFile(BtRepository, "z/X1/build.zip", "COMMITID=" + Sha1.ToUpper(), Zip("a/dev_trace/t.h", "a/dev_trace/m.mem", "a/other/readme.txt"));
            var service = ArtifactoryServiceFactory.CreateNew().GetBtArtifactoryService();

            var slim = service.DownLoadArtifacts(new BtArtifactoryDownLoadData { BuildSha1 = slimSha1, HwToken = "X1", DestinationFolder = m_Destination });
            var zip = service.DownLoadArtifacts(new BtArtifactoryDownLoadData { BuildSha1 = Sha1, HwToken = "X1", DestinationFolder = m_Destination });

            Assert.True(slim.HasPassed, slim.ErrorMessage);
            // fw.axf is not kept from the slim set, while log.bin and trace.h are.
            Assert.Equal(new[] { "log.bin", "trace.h" }, FileNames(slim.DownLoadDirectory));
            Assert.True(zip.HasPassed, zip.ErrorMessage);
            // The folder name is the hardware token, an underscore, then the SHA1.
            Assert.Equal(Path.Combine(m_Destination, "X1_" + Sha1), zip.DownLoadDirectory.FullName);
            Assert.Equal(new[] { "t.h" }, FileNames(zip.DownLoadDirectory));

            // Without headers only the ".h" files go; "fw.hex" merely contains ".h".
            AddFile(BtRepository, "s/Layout/E/X1/dev_trace/fw.hex", "COMMITID=" + slimSha1.ToUpper(), new byte[] { 1 });
            var noHeaders = service.DownLoadArtifacts(new BtArtifactoryDownLoadData { BuildSha1 = slimSha1, HwToken = "X1", DestinationFolder = m_Destination, IncludeHeaderFiles = false });
            Assert.True(noHeaders.HasPassed, noHeaders.ErrorMessage);
            Assert.Equal(new[] { "fw.hex", "log.bin" }, FileNames(noHeaders.DownLoadDirectory));
        }

        [Fact]
        public void ErrorsAreReportedInTheResult()
        {
            var factory = ArtifactoryServiceFactory.CreateNew();

            // Unknown repository: the storage request is refused.
            var unknownRepository = factory.GetWifiArtifactoryService().DownLoadArtifacts(WiFiData(Sha1));
            Assert.False(unknownRepository.HasPassed);
            Assert.StartsWith("Failed to download data from artifactory, Message:", unknownRepository.ErrorMessage);
            // The server's 404 status is carried into the message.
            Assert.Contains("404", unknownRepository.ErrorMessage);

            // No artifact for the SHA1 and this hardware: one for other hardware is not taken.
            AddTarGz(WiFiRepository, "b/hw2-A0-phy2-A0/upload_official_pack_ELF_ALL_DBG_FILE/elf.tgz", "FW_SHA1=" + Sha1, "fw.elf");
            var noArtifact = factory.GetWifiArtifactoryService().DownLoadArtifacts(WiFiData(Sha1));
            Assert.False(noArtifact.HasPassed);
            Assert.Equal($"Could locate any artifacts for sha1 {Sha1} and hw hw1-B0-phy1-C0", noArtifact.ErrorMessage);

            // A server that does not answer.
            Environment.SetEnvironmentVariable("ARTIFACTORY_URL", $"http://127.0.0.1:{FreePort()}/artifactory");
            var noServer = factory.GetWifiArtifactoryService().DownLoadArtifacts(WiFiData(Sha1));
            Assert.False(noServer.HasPassed);
            Assert.StartsWith("Failed to download data from artifactory, Message:", noServer.ErrorMessage);
        }

        private WiFiArtifactoryDownLoadData WiFiData(string sha1)
        {
            return new WiFiArtifactoryDownLoadData
            {
                BuildSha1 = sha1, HwToken = "hw1", HwStep = "B0", PhyToken = "phy1", PhyStep = "C0", DestinationFolder = m_Destination
            };
        }

        private static string[] FileNames(DirectoryInfo directory)
        {
            // Ordinal order keeps the assertions independent of culture; only top-level files are
            // listed.
            return directory.GetFiles().Select(file => file.Name).OrderBy(name => name, StringComparer.Ordinal).ToArray();
        }

        private void AddFile(string repository, string path, string property, byte[] content)
        {
            var file = Path.Combine(m_Repositories, repository, path);
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            File.WriteAllBytes(file, content);
            // Each artifact's property goes into a ".properties" file beside it, as one line.
            File.WriteAllText(file + ".properties", property + Environment.NewLine);
        }

        private void AddTarGz(string repository, string path, string property, params string[] entries)
        {
            using var bytes = new MemoryStream();
            // leaveOpen keeps the MemoryStream usable after the writers close, and they must close
            // before ToArray so that the archive is complete.
            using (var gzip = new GZipStream(bytes, CompressionLevel.Fastest, true))
            using (var tar = new TarWriter(gzip, TarEntryFormat.Ustar))
            {
                foreach (var entry in entries)
                {
                    // Every entry holds the single byte 7; the tests depend only on the names.
                    tar.WriteEntry(new UstarTarEntry(TarEntryType.RegularFile, entry) { DataStream = new MemoryStream(new byte[] { 7 }) });
                }
            }

            AddFile(repository, path, property, bytes.ToArray());
        }

        private static byte[] Zip(params string[] entries)
        {
            using var bytes = new MemoryStream();
            // leaveOpen keeps the stream readable after the archive is disposed, and disposing it
            // writes the central directory that ToArray needs.
            using (var zip = new ZipArchive(bytes, ZipArchiveMode.Create, true))
            {
                foreach (var entry in entries)
                {
                    using var stream = zip.CreateEntry(entry).Open();
                    stream.WriteByte(7);
                }
            }

            return bytes.ToArray();
        }

        private static int FreePort()
        {
            // Port 0 lets the system choose a free port, and stopping the listener lets the server
            // bind that port.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }
    }
}

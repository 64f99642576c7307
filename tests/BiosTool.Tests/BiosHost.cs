using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Newtonsoft.Json.Linq;

namespace BiosTool.Tests
{
    /// <summary>
    /// Runs WtfBox.Net from its command (dotnet WtfBox.Net.dll wtf.json plugins.json) with the shipped
    /// plugins.json, on a free loopback port, in a folder of its own that is also its temp folder
    /// (TMPDIR), so the Prinerel temp directory is Folder/PRINEREL2G/Temp. The folder holds the device
    /// files of the two stand-ins (stubs/WlanApi, stubs/UefiVariables), which must be on LD_LIBRARY_PATH.
    /// </summary>
    public sealed class BiosHost : IDisposable
    {
        public const string DsmGuid = "F21202BF-8F78-4DC6-A5B3-1F738E285ADE";
        public const string UefiGuid = "{92DAAF2F-C02B-455B-B2EC-F5A3594F4AEA}";

        public readonly string Folder = Directory.CreateTempSubdirectory("biostool").FullName;
        public readonly string TempDirectory;
        private readonly Process m_Process;
        private readonly StringBuilder m_Output = new StringBuilder();
        private readonly HttpClient m_Http = new HttpClient { Timeout = TimeSpan.FromSeconds(30) };
        private readonly string m_ApiUri;
        private readonly ManualResetEventSlim m_Started = new ManualResetEventSlim();

        public BiosHost()
        {
            TempDirectory = Directory.CreateDirectory(Path.Combine(Folder, "PRINEREL2G", "Temp")).FullName;
            foreach (var file in Directory.GetFiles(Path.Combine(AppContext.BaseDirectory, "data")))
                File.Copy(file, Path.Combine(TempDirectory, Path.GetFileName(file)));
            File.WriteAllText(Path.Combine(Folder, "wlanapi-device.txt"), string.Join("\n",
                "interface 5f1c2a9e-0b7d-4c3e-9a21-6d4e8f0b1c2d 1 Intel(R) Wi-Fi 6E AX211 160MHz",
                AcpiMethod("WRDS", 0, new uint[] { 7, 1, 100, 120 }),
                AcpiMethod("SPLC", 0, new uint[] { 7, 20000 }, new uint[] { 7, 15000 }),
                DsmFunction(0, 0x7), DsmFunction(1, 1), DsmFunction(2, 2)) + "\n");
            WriteUefiVariables(new[] { ("DE", 2), ("JP", 3), ("US", 1) });

            var port = FreePort();
            m_ApiUri = $"http://127.0.0.1:{port}/api/BiosToolService/";
            var wtf = JObject.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "wtf.json")));
            wtf["gateway"]["port"] = port.ToString();
            File.WriteAllText(Path.Combine(Folder, "wtf.json"), wtf.ToString());
            File.WriteAllText(Path.Combine(Folder, "db.json"), new JObject { ["temp_output_path"] = Folder }.ToString());

            var startInfo = new ProcessStartInfo(Environment.GetEnvironmentVariable("DOTNET_HOST_PATH") ?? "dotnet")
            {
                WorkingDirectory = Folder,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                UseShellExecute = false
            };
            startInfo.Environment["TMPDIR"] = Folder;
            startInfo.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "WtfBox.Net.dll"));
            startInfo.ArgumentList.Add(Path.Combine(Folder, "wtf.json"));
            startInfo.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "plugins.json"));
            m_Process = new Process { StartInfo = startInfo };
            m_Process.OutputDataReceived += OnOutput;
            m_Process.ErrorDataReceived += OnOutput;
            m_Process.Start();
            m_Process.BeginOutputReadLine();
            m_Process.BeginErrorReadLine();
            if (!m_Started.Wait(TimeSpan.FromSeconds(60)))
                throw new TimeoutException("The host did not start:\n" + m_Output);
        }

        /// <summary>
        /// Posts to an endpoint of BiosToolService and returns the JSON answer.
        /// </summary>
        public JObject Post(string endPoint, string body)
        {
            var response = m_Http.PostAsync(m_ApiUri + endPoint, new StringContent(body)).Result;
            var text = response.Content.ReadAsStringAsync().Result;
            if (response.StatusCode != HttpStatusCode.OK)
                throw new HttpRequestException($"{response.StatusCode}: {text}");
            return JObject.Parse(text);
        }

        /// <summary>
        /// The regulatory-domain variable (revision 1, MCC "US") and the SGOM table (revision 1, one 4-bit
        /// WGDS entry per two-letter code, low nibble first) with the given entries.
        /// </summary>
        public void WriteUefiVariables((string code, int wgds)[] sgomEntries)
        {
            var sgom = new byte[1 + 26 * 26 / 2];
            sgom[0] = 1;
            foreach (var (code, wgds) in sgomEntries)
            {
                var index = (code[0] - 'A') * 26 + code[1] - 'A';
                sgom[1 + index / 2] |= (byte)(index % 2 == 0 ? wgds : wgds << 4);
            }
            File.WriteAllText(Path.Combine(Folder, "uefi-variables.txt"),
                $"UefiCnvWlanWRDD {UefiGuid} 0153550000\nUefiCnvWlanSarGeoOffsetMapping {UefiGuid} {Convert.ToHexString(sgom)}\n");
        }

        public void Dispose()
        {
            if (!m_Process.HasExited) m_Process.Kill(true);
            m_Process.WaitForExit(10000);
            m_Http.Dispose();
            try
            {
                Directory.Delete(Folder, true);
            }
            catch (IOException)
            {
            }
        }

        /// <summary>
        /// Device line answering the whole-method OID for one method: the request's table name (at
        /// offset 8 of its data) selects it; the reply is {status, length, name, ACPI eval output buffer}
        /// with an integer revision and one package of integers per array.
        /// </summary>
        private static string AcpiMethod(string name, uint revision, params uint[][] packages)
        {
            var arguments = Integer(revision).Concat(packages.SelectMany(values =>
            {
                var content = values.SelectMany(Integer).ToArray();
                return U16(3).Concat(U16(content.Length)).Concat(content);
            })).ToArray();
            var buffer = U32(0x426F6541).Concat(U32((uint)arguments.Length)).Concat(U32((uint)packages.Length + 1)).Concat(arguments).ToArray();
            var nameBytes = Encoding.ASCII.GetBytes(name);
            var reply = U32(0).Concat(U32((uint)buffer.Length)).Concat(nameBytes).Concat(buffer);
            return $"oid FF400227@8={Convert.ToHexString(nameBytes)} {Convert.ToHexString(reply.ToArray())}";
        }

        /// <summary>
        /// Device line answering the _DSM OID for one function of revision 0: the request starts with
        /// {guid, revision, function}; the reply adds the arguments, the return value and status 0.
        /// </summary>
        private static string DsmFunction(uint function, uint value)
        {
            var request = new Guid(DsmGuid).ToByteArray().Concat(U32(0)).Concat(U32(function)).ToArray();
            var reply = request.Concat(U32(0)).Concat(U32(value)).Concat(BitConverter.GetBytes(0L));
            return $"oid FF400229@0={Convert.ToHexString(request)} {Convert.ToHexString(reply.ToArray())}";
        }

        private static byte[] Integer(uint value) => U16(0).Concat(U16(4)).Concat(U32(value)).ToArray();

        private static byte[] U16(int value) => BitConverter.GetBytes((ushort)value);

        private static byte[] U32(uint value) => BitConverter.GetBytes(value);

        private void OnOutput(object sender, DataReceivedEventArgs e)
        {
            lock (m_Output) m_Output.AppendLine(e.Data);
            if (e.Data?.StartsWith("WtfBox.Net started") == true) m_Started.Set();
        }

        private static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }
    }
}

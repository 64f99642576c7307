using System;
using System.IO;
using System.Linq;
using System.Text;
using Newtonsoft.Json.Linq;
using WtfHost.Tests;

namespace BiosTool.Tests
{
    /// <summary>
    /// The host (HostProcess) on a free loopback port, in a folder of its own that is also its temp
    /// folder (TMPDIR), so the Prinerel temp directory is Folder/PRINEREL2G/Temp. The folder holds the
    /// device files of the two stand-ins (stubs/WlanApi, stubs/UefiVariables), which must be on
    /// LD_LIBRARY_PATH.
    /// </summary>
    public sealed class BiosHost : HostProcess
    {
        public const string DsmGuid = "F21202BF-8F78-4DC6-A5B3-1F738E285ADE";
        public const string UefiGuid = "{92DAAF2F-C02B-455B-B2EC-F5A3594F4AEA}";

        public BiosHost()
            : base(prepare: (folder, environment) =>
            {
                environment["TMPDIR"] = folder;
                var tempDirectory = Directory.CreateDirectory(Path.Combine(folder, "PRINEREL2G", "Temp")).FullName;
                foreach (var file in Directory.GetFiles(Path.Combine(AppContext.BaseDirectory, "data")))
                    File.Copy(file, Path.Combine(tempDirectory, Path.GetFileName(file)));
                File.WriteAllText(Path.Combine(folder, "wlanapi-device.txt"), string.Join("\n",
                    "interface 5f1c2a9e-0b7d-4c3e-9a21-6d4e8f0b1c2d 1 Intel(R) Wi-Fi 6E AX211 160MHz",
                    AcpiMethod("WRDS", 0, new uint[] { 7, 1, 100, 120 }),
                    AcpiMethod("SPLC", 0, new uint[] { 7, 20000 }, new uint[] { 7, 15000 }),
                    DsmFunction(0, 0x7), DsmFunction(1, 1), DsmFunction(2, 2)) + "\n");
                WriteUefiVariables(folder, new[] { ("DE", 2), ("JP", 3), ("US", 1) });
                File.WriteAllText(Path.Combine(folder, "db.json"), new JObject { ["temp_output_path"] = folder }.ToString());
            })
        {
        }

        public string TempDirectory => Path.Combine(Folder, "PRINEREL2G", "Temp");

        /// <summary>
        /// Posts to an endpoint of BiosToolService and returns the JSON answer.
        /// </summary>
        public JObject CallService(string endPoint, string body) => JObject.Parse(Call("BiosToolService/" + endPoint, body));

        /// <summary>
        /// The regulatory-domain variable (revision 1, MCC "US") and the SGOM table (revision 1, one 4-bit
        /// WGDS entry per two-letter code, low nibble first) with the given entries.
        /// </summary>
        public void WriteUefiVariables((string code, int wgds)[] sgomEntries) => WriteUefiVariables(Folder, sgomEntries);

        private static void WriteUefiVariables(string folder, (string code, int wgds)[] sgomEntries)
        {
            var sgom = new byte[1 + 26 * 26 / 2];
            sgom[0] = 1;
            foreach (var (code, wgds) in sgomEntries)
            {
                var index = (code[0] - 'A') * 26 + code[1] - 'A';
                sgom[1 + index / 2] |= (byte)(index % 2 == 0 ? wgds : wgds << 4);
            }
            File.WriteAllText(Path.Combine(folder, "uefi-variables.txt"),
                $"UefiCnvWlanWRDD {UefiGuid} 0153550000\nUefiCnvWlanSarGeoOffsetMapping {UefiGuid} {Convert.ToHexString(sgom)}\n");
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
    }
}

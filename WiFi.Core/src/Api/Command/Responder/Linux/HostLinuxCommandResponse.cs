/*
 * Keeps a file reader and a new response structure for Linux, and turns hex text into bytes at one
 * character per byte. For example, "A3" gives {10, 3}, and any character that is not hex makes
 * Convert.ToByte throw FormatException.
 */
using System;
using System.Linq;
using WiFi.Core.Api.File;

namespace WiFi.Core.Api.Command.Responder.Linux
{
    public class HostLinuxCommandResponse
    {
        readonly IFileReader m_FileReader;
        const int RetryTimeOut = 1000;
        readonly LinuxSvCommandResponseOidStructure m_SvCmdResStruct;

        public HostLinuxCommandResponse(IFileReader fileReader)
        {
            m_FileReader = fileReader;
            m_SvCmdResStruct = new LinuxSvCommandResponseOidStructure();
        }
        public static byte[] StringToByteArray(string hex)
        {
            return Enumerable.Range(0, hex.Length)
                             .Select(x => Convert.ToByte(hex.Substring(x, 1), 16))
                             .ToArray();
        }
    }

}

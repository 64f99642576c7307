/*
 * Builds a pcap capture as bytes: a global header whose link type depends on the radiotap header
 * size, then each buffer's bytes in order with a 4-byte field removed after the header. The size
 * comes from the RadioTapHeaderSize app setting of this assembly's configuration, defaulting to
 * 16, and subclasses override the per-buffer layout and link type.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;

using Etw.Core.Api.Buffer;
using Etw.Core.Api.WiFi.Data.PcapData;
using Etw.Core.Api.WiFi.Pcap;

namespace Etw.Core.WiFi.Pcap
{
    internal class ZeroVersionPcapParser : IPcapVersionParser
    {
        private readonly IEnumerable<EtwBuffer> m_Buffers;

        internal ZeroVersionPcapParser(IEnumerable<EtwBuffer> buffers)
        {
            m_Buffers = buffers;
        }

        public IEnumerable<byte> GetData()
        {
            var data = new List<byte>();

            data.AddRange(ConvertHeaderToByteArray());

            m_Buffers.ToList().ForEach(buffer =>
            {
                data.AddRange(GetPcapDataFromBuffer(buffer));
            });

            return data;
        }

        protected virtual IEnumerable<byte> GetPcapDataFromBuffer(EtwBuffer buffer)
        {
            // Example with the default 16: the first 32 bytes are kept and bytes 32–35 skipped;
            // checked makes an oversized configured value throw instead of wrapping.
            var size = checked(16 + GetRadioTapHeaderSize());
            var headerData = buffer.Data.Take(size);
            var frameData = buffer.Data.Skip(size + 4);
            return headerData.Concat(frameData);
        }

        protected virtual uint GetLinkType()
        {
            // A configured size of 0 selects 105; any other size selects 127.
            if (GetRadioTapHeaderSize() != 0)
            {
                return 127;
            }
            else
            {
                return 105;
            }
        }

        private IEnumerable<byte> ConvertHeaderToByteArray()
        {
            var header = new PcapWiFiHeader()
            {
                MagicNumber = 2712847316,
                ThisZone = 0,
                Network = GetLinkType(),
                Snaplen = 0,
                SigFigs = 0,
                VersionMajor = 0x0002,
                VersionMinor = 0x0004
            };

            // The struct is marshalled into unmanaged memory and copied back to obtain its
            // in-memory layout as bytes.
            var headerSize = Marshal.SizeOf(header);
            var byteArray = new byte[headerSize];
            var headerPointer = Marshal.AllocHGlobal(headerSize);
            Marshal.StructureToPtr(header, headerPointer, false);
            Marshal.Copy(headerPointer, byteArray, 0, headerSize);
            Marshal.FreeHGlobal(headerPointer);

            return byteArray;
        }

        private int GetRadioTapHeaderSize()
        {
            const int DefaultHeaderSize = 16;

            // The configuration is reopened on every call, so each buffer re-reads the setting.
            var assemblyPath = Assembly.GetExecutingAssembly().Location;
            var configuration = ConfigurationManager.OpenExeConfiguration(assemblyPath);
            var settings = configuration.AppSettings.Settings;

            const string RadioTapHeaderSizeKeyName = "RadioTapHeaderSize";
            if (settings.AllKeys.Contains(RadioTapHeaderSizeKeyName))
            {
                var headerSize = settings[RadioTapHeaderSizeKeyName].Value.Trim();
                // An empty value or -1 falls back to the default; other non-numeric text makes
                // int.Parse throw.
                if (!string.IsNullOrEmpty(headerSize) && headerSize != "-1")
                {
                    return int.Parse(headerSize);
                }
            }

            return DefaultHeaderSize;
        }
    }
}

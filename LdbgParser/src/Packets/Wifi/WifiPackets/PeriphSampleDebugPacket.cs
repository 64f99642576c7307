/*
 * Base for peripheral access packets. Its constructor registers the peripheral parser, replaces a
 * zero timestamp with the last known one and calls the derived CalculateOperation. Subclass
 * constructors then fill PerAddresses and Data and call SetFields. SetFields resolves the register
 * name and adds the register's subfields as fields.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace LdbgParser.Packets.Wifi.WifiPackets
{
    abstract class PeriphSampleDebugPacket : WifiDebugPacket
    {
        [JsonIgnore]public List<uint>   PerAddresses;
        [JsonIgnore]public uint         Data;
        [JsonProperty(Order = 0)] public String     RegisterName;
        [JsonIgnore] public bool IsWrite;
        [JsonProperty(Order = 0)] public String     WriteOrRead;
        [JsonProperty(Order = 0)] public String     PeriphData;
        [JsonIgnore] public string Source; 
        protected abstract void CalculateOperation();
        public PeriphSampleDebugPacket(DebugPacketInfo debugPacketInfo)
            : base(debugPacketInfo)
        {
            debugPacketInfo.Parser.AddParser("PeriphDebugParser", debugPacketInfo.Config);
            Timestamp = (Timestamp == 0) ? debugPacketInfo.LastKnownTimestamp : Timestamp;
            SourceName = "WIFI_LMAC_PEREIPH";
            // This is a virtual call made before the derived constructor body runs and before
            // PerAddresses exists, so overrides may only set Source, IsWrite, ValidSample and
            // similar fields.
            CalculateOperation();
            PerAddresses = new List<uint>();
        }

        protected void SetFields(Parsers.IParser parser)
        {
            // Data is shown as eight lowercase hex digits, for example 0x1F becomes "0000001f".
            PeriphData = Data.ToString("x8");

            var regName = parser.GetPeriphParser().GetRegisterName(PerAddresses, out var index);

            // A positive index is appended in brackets, giving for example "REG[2]"; index 0
            // leaves the plain name.
            RegisterName = index > 0 ? regName + '[' + index + ']' : regName;

            parser
                .GetPeriphParser()
                .CreateSubGenericFields(Fields, regName, Data, Timestamp);
        }
    }
}

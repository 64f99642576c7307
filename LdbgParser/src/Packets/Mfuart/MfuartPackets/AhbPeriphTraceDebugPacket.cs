/*
 * Decodes an MFUART AHB peripheral access trace into a register name, a read or write label and
 * the data value. Before decoding, it registers the peripheral parser it relies on. The address
 * and data dwords follow the timestamp when one is present; otherwise they start DataArray. Event
 * id 0 is a dword read and 16 a dword write. The peripheral parser then names the register and
 * adds the per-field entries to Fields, stamped with this packet's timestamp.
 */
using LdbgParser.Packets.Attributes;
using LdbgParser.Printers;
using Newtonsoft.Json;

namespace LdbgParser.Packets.Mfuart.MfuartPackets
{
    [PacketData(Name="MFUART AHB")]
    internal class AhbPeriphTraceDebugPacket : DebugPacket, IMfuartDebugPacket
    {
        public enum AhbAccessType
        {
            ReadDword = 0,
            WriteDword = 1
        }

        [JsonIgnore]
        public AhbAccessType Operation;
        [JsonIgnore]
        public uint PerAddress;
        [JsonIgnore]
        public uint Data;

        [JsonProperty(Order = 0)]
        public string RegisterName;
        [JsonIgnore]
        public bool IsWrite;
        [JsonProperty(Order = 0)]
        public string WriteOrRead;
        [JsonProperty(Order = 0)]
        public string PeriphData;
        [JsonIgnore]
        public string Source;

        public AhbPeriphTraceDebugPacket(DebugPacketInfo debugPacketInfo) : base(debugPacketInfo)
        {
            DebugpacketStringbuilder = new MfuartPeriphSamplePrinter();
            debugPacketInfo.Parser.AddParser("AhbPeriphDebugParser", debugPacketInfo.Config);
            SourceName = "MFUART_PERIPH";

            // Only two or three dwords are accepted, matching an address and data pair with or
            // without a leading timestamp dword.
            if (!ValidSample || DataArray.Length < 2 || 3 < DataArray.Length)
            {
                ValidSample = false;
                return;
            }

            if (HasTimestamp)
            {
                //the timestamp gets set again in the setFieldsTimeStamp method
                Timestamp = Timestamp;
                PerAddress = DataArray[1];
                Data = DataArray[2];
            }
                
            else
            {
                PerAddress = DataArray[0];
                Data = DataArray[1];
            }

            switch (EventId)
            {
                case 0:
                    Operation = AhbAccessType.ReadDword;
                    EventName = "AHB_PERIPH_RD_DW";
                    IsWrite = false;
                    break;
                case 16:
                    Operation = AhbAccessType.WriteDword;
                    EventName = "AHB_PERIPH_WR_DW";
                    IsWrite = true;
                    break;
            }

            Source = EventName;
            PeriphData = Data.ToString("x8");
            
            uint indexInArray;
            var registerName = debugPacketInfo.Parser.GetPeriphParser().GetRegisterName(PerAddress, out indexInArray);
            // Example: an address resolved to array index 3 is shown as the register name followed
            // by [3]; index 0 shows the bare name.
            RegisterName = indexInArray > 0 ? registerName + "[" + indexInArray + "]" : registerName;
                
            debugPacketInfo.Parser.GetPeriphParser().CreateSubGenericFields(this.Fields, registerName, this.Data, this.Timestamp);
        }
    }
}

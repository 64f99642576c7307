/*
 * Walks native result trees through raw pointers and copies them into managed objects, so the
 * caller can release the native memory right afterwards. Text results are an array of per-file
 * entries, each holding an array of string pointers. Debug results nest four levels deep: files,
 * packets, fields and subfields. Each level is read as a contiguous array of structs by adding
 * index times the struct's marshaled size to the base pointer. The ref pointer arguments are only
 * read.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using ValvoTix.TraceParser.Net.Api.Packet.DebugPackets;
using ValvoTix.TraceParser.Net.Api.Packet.TextPacket;
using ValvoTix.TraceParser.Net.Imp.Native.Packet;
using ValvoTix.TraceParser.Net.Imp.Native.Packet.Class;
using ValvoTix.TraceParser.Net.Imp.Native.Packet.Structs;
using ValvoTix.TraceParser.Net.Imp.Native.Packet.Structs.Text;

namespace ValvoTix.TraceParser.Net.Imp.Service.Packets
{
    class DebugPacketExtractor : IDebugPacketExtractor
    {
        public IEnumerable<TextPacketData> GetTextPacketData(ref IntPtr packetList)
        {
            // A null result pointer yields an empty sequence instead of a failed read.
            if (packetList == IntPtr.Zero) return Enumerable.Empty<TextPacketData>();            
            var packetsTextList = Marshal.PtrToStructure<DebugPacketsTextList>(packetList);            
            var textPackets = new List<TextPacketData>();
            for (ulong i = 0; i < packetsTextList.Count; i++)
            {
                // Element i starts at Data plus i times the marshaled struct size. For example,
                // with a 24-byte struct, element 2 is read at Data + 48.
                var currentPackets = Marshal.PtrToStructure<DebugPacketsText>(packetsTextList.Data + ((int)i * Marshal.SizeOf(typeof(DebugPacketsText))));
                var packetStringsList = new List<string>();
                // The packet holds the same list that the loop below fills, so adding strings
                // later completes it.
                var textPacket = new TextPacketData
                {
                    Name = currentPackets.FileName,
                    Data = packetStringsList
                };

                IntPtr[] packetStringsArray = new IntPtr[currentPackets.PacketStringsCount];
                // Copies the whole pointer array in one step before each pointer is dereferenced.
                Marshal.Copy(currentPackets.PacketStrings, packetStringsArray, 0, (int)currentPackets.PacketStringsCount);                

                // PtrToStringAnsi copies each null-terminated string into a managed string; a null
                // pointer gives a null entry.
                for (ulong j = 0; j < currentPackets.PacketStringsCount; j++) packetStringsList.Add(Marshal.PtrToStringAnsi(packetStringsArray[j]));
                textPackets.Add(textPacket);
            }
            
            return textPackets;
        }

        /// <inheritdoc />
        public IEnumerable<IDebugPackets> GetPacketData(ref IntPtr packetList)
        {
            if (packetList == IntPtr.Zero) return Enumerable.Empty<IDebugPackets>();
            // Counts at every level are cast to int before being used for loop bounds and offsets.
            var packetsList = Marshal.PtrToStructure<DebugPacketsList>(packetList);
            var debugEvents = new List<IDebugPackets>();
            for (int it1 = 0; it1 < (int)packetsList.Count; it1++)
            {
                // Each file entry is added to the result before its packets are read; its Packets
                // list is attached first and filled afterwards.
                var packetListStruct = Marshal.PtrToStructure<DebugPacketListStruct>(packetsList.DebugPacketList + it1 * Marshal.SizeOf(typeof(DebugPacketListStruct)));
                var packets = new DebugPacketList
                {
                    Name = packetListStruct.FileName
                };
                debugEvents.Add(packets);
                var filePacketsList = new List<IDebugPacket>();
                packets.Packets = filePacketsList;
                for (int it2 = 0; it2 < (int)packetListStruct.PacketCount; it2++)
                {
                    var packet = Marshal.PtrToStructure<DebugPacketStruct>(packetListStruct.Packets + it2 * Marshal.SizeOf(typeof(DebugPacketStruct)));
                    // The header is copied value by value, so nothing in it refers back to native
                    // memory.
                    var debugPacketHeader = new DebugPacketHeader
                    {
                        EventId = packet.Header.EventId,
                        InitiatorId = packet.Header.InitiatorId,
                        SignatureId = packet.Header.SignatureId,
                        HasTimestamp = packet.Header.HasTimestamp,
                        Timestamp = packet.Header.Timestamp,
                        RawMode = packet.Header.RawMode
                    };
                    var debugPacket = new DebugPacket
                    {
                        Name = packet.Name,
                        SourceName = packet.SourceName,
                        Header = debugPacketHeader,
                        IsValid = packet.IsValid
                    };
                    filePacketsList.Add(debugPacket);
                    var fieldsList = new List<IDebugPacketField>();
                    debugPacket.Fields = fieldsList;
                    // Fields follow the same offset scheme, using the packet's own Fields pointer
                    // and FieldCount.
                    for (int it3 = 0; it3 < (int)packet.FieldCount; it3++)
                    {
                        var fieldStruct = Marshal.PtrToStructure<DebugPacketFieldStruct>(packet.Fields + it3 * Marshal.SizeOf(typeof(DebugPacketFieldStruct)));
                        var debugPacketField = new DebugPacketField
                        {
                            Name = fieldStruct.Name,
                            Value = fieldStruct.Value,
                            IsValid = fieldStruct.IsValid
                        };
                        fieldsList.Add(debugPacketField);
                        var subFieldList = new List<IDebugPacketSubField>();
                        debugPacketField.SubFields = subFieldList;
                        for (int it4 = 0; it4 < (int)fieldStruct.SubFieldCount; it4++)
                        {
                            // Innermost level: subfields are copied with their raw value, display
                            // value and display method.
                            var subFieldStruct = Marshal.PtrToStructure<DebugPacketSubFieldStruct>(fieldStruct.SubFields + it4 * Marshal.SizeOf(typeof(DebugPacketSubFieldStruct)));
                            var subField = new DebugPacketSubField
                            {
                                Name = subFieldStruct.Name,
                                Value = subFieldStruct.Value,
                                DisplayValue = subFieldStruct.DisplayValue,
                                DisplayMethod = subFieldStruct.DisplayMethod
                            };
                            subFieldList.Add(subField);
                        }
                    }
                }
            }

            return debugEvents;
        }
    }
}

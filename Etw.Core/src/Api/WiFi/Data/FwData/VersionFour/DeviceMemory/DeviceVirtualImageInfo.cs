using Etw.Core.Api.WiFi.Data.FwData.General;
using Etw.Core.Api.WiFi.Data.FwData.General.Attributes;
using System;
using System.Linq;

namespace Etw.Core.Api.WiFi.Data.FwData.VersionFour.DeviceMemory
{
    /* Dump Device Virtual Image
      	<event version="4" value="12" channel="Diagnostic" level="win:LogAlways"   template="Dump Device Virtual Mem Info" symbol="DumpDeviceVirtualImageInfo"/>
      	<template tid="Dump Device Virtual Image'>
      		<data name="Core" inType="win:UInt32"/>
      		<data name="Source" inType="win:UInt32"/>
      		<data name="EventReason" inType="win:UInt32" outType="fw:FW_DIAG_REASON"/>
      		<data name="UniqueId" inType="win:UInt32"/>
      		<data name="Parts" inType="win:UInt16"/>
      		<data name="Part" inType="win:UInt16" outType="fw:HEXINT16"/>
      		<data name="Index" inType="win:UInt32" outType="fw:INT"/>
      		<data name="BuffSize" inType="win:UInt32" outType="fw:INT"/>
      		<data name="Buff" inType="win:Binary" outType="fw:BYTEARRAY"/>
      	</template>
    */

    [EventType(12, 4)]
    public class DeviceVirtualImageInfo: GenericInfo
    {
        /// <summary>
        /// Parsing starts at LastIndex 20, right after the common header. BufferSize is then read
        /// from offset 20 and the data starts at offset 24.
        /// </summary>
        internal DeviceVirtualImageInfo(byte[] arr)
            :base(arr)
        {
            BufferSize = BitConverter.ToInt32(arr, LastIndex);
            LastIndex += sizeof(int);
            // Buffer takes every byte to the end of the payload; it is not cut to BufferSize.
            Buffer = arr.Skip(LastIndex).ToArray();
        }

        /// <summary>
        /// Index repeats the header's Part field; the payload's own Index field is never read.
        /// </summary>
        public int Index => Part;

        public int BufferSize { get; }

        public byte[] Buffer { get; }
    }
}

using System;
using Etw.Core.Api.WiFi.Data.FwData.General;
using Etw.Core.Api.WiFi.Data.FwData.General.Attributes;

namespace Etw.Core.Api.WiFi.Data.FwData.VersionFive.HostEvents
{
    /*
    FW_DEBUG_EVENT
      	<event version="5" value="120" channel="Analytic"   level="win:LogAlways"   template="FW Debug Event for ver 5"/>
      	<template tid="FW Debug Event for ver 5">
      		<data name="EventID" inType="win:UInt32"  />
      		<data name="SystemTime" inType="win:UInt32" />
      		<data name="Data1" inType="win:UInt32" />
      		<data name="Data2" inType="win:UInt32" />
      		<data name="Data3" inType="win:UInt32" />
      		<data name="Severity" inType="win:UInt32" outType="fw:FW_DEBUG_EVENT_SEVERITY" />
      	</template>
    */
    [EventType(120, 5)]
    public class FwDebugHostEventVersionFive : GenericInfo
    {
        /// <summary>
        /// The base class still parses the first 20 bytes as the diagnostic header, though this
        /// payload starts with EventID. The six fields are read from offset 0 onward, so the
        /// payload needs 24 bytes.
        /// </summary>
        internal FwDebugHostEventVersionFive(byte[] arr)
            : base(arr)
        {
            LastIndex = 0;
            EventId = BitConverter.ToUInt32(arr, LastIndex);
            LastIndex += sizeof (int);
            SystemTime = BitConverter.ToUInt32(arr, LastIndex);
            LastIndex += sizeof (int);
            Data1 = BitConverter.ToUInt32(arr, LastIndex);
            LastIndex += sizeof (int);
            Data2 = BitConverter.ToUInt32(arr, LastIndex);
            LastIndex += sizeof (int);
            Data3 = BitConverter.ToUInt32(arr, LastIndex);
            LastIndex += sizeof (int);
            Severity = BitConverter.ToUInt32(arr, LastIndex);
            LastIndex += sizeof (int);
        }

        public UInt32 EventId { get; }

        public UInt32 SystemTime { get; }

        public UInt32 Data1 { get; }

        public UInt32 Data2 { get; }

        public UInt32 Data3 { get; }

        public UInt32 Severity { get; }
    }
}

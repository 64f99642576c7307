using Etw.Core.Api.WiFi.Data.FwData.General;
using Etw.Core.Api.WiFi.Data.FwData.General.Attributes;

namespace Etw.Core.Api.WiFi.Data.FwData.VersionFive.HostEvents
{
    /*
    FW_DEBUG_EARLY_EVENT
      	<event version="5" value="119" channel="Trigger"   level="win:LogAlways"   template="Version 5 Fw Debug Events Header"/>
      	<template tid="Version 5 Fw Debug Events Header">
      		<data name="EventsInBuffer" inType="win:UInt8" outType="win:UInt8" />
      		<data name="TotalNumOfEvents" inType="win:UInt8" outType="win:UInt8" />
      	</template>
    */
    [TriggerEventType(119, 5)]
    public class FwDebugHostEventVersionFiveHeader : GenericInfo
    {
        /// <summary>
        /// Reads two single bytes after the 20 bytes the base class consumes, so the payload needs
        /// at least 22 bytes.
        /// </summary>
        internal FwDebugHostEventVersionFiveHeader(byte[] arr)
            : base(arr)
        {
            EventsInBuffer = arr[LastIndex++];
            // LastIndex is not moved past the second byte, since nothing more is read.
            TotalNumOfEvents = arr[LastIndex];
        }

        public byte EventsInBuffer { get; }

        public byte TotalNumOfEvents { get; }
    }
}

/*
 * Groups firmware debug buffers into debug events, each keyed by a GenericDebugEventInfo and
 * holding lists of TLV, region entry, software info and shared memory configuration items. Event
 * ids come from the EventTypeAttribute on each item type, and buffers are read in order, starting
 * at the first TLV buffer. A TLV buffer either joins the current event or opens a new one, based
 * on a per-instance count of TLV sources left and on whether its source repeats. Later buffers are
 * attached to the newest event: region headers become entries, data chunks join the entry whose
 * trigger and region ids match, and software info can set the event's time.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Reflection;
using Etw.Core.Api.Buffer;
using Etw.Core.Api.WiFi.Data.FwData;
using Etw.Core.Api.WiFi.Data.FwData.General;
using Etw.Core.Api.WiFi.Data.FwData.General.Attributes;
using Etw.Core.Api.WiFi.Data.FwData.VersionFour.GenericDebug;
using Etw.Core.Api.WiFi.Data.FwData.VersionSix.DeviceMemory;
using Etw.Core.Api.WiFi.Data.FwData.VersionSix.Region;
using Etw.Core.Api.WiFi.Data.FwData.VersionSix.Region.Chunk;
using Etw.Core.Api.WiFi.Data.FwData.VersionSix.Region.Header;
using Etw.Core.Api.WiFi.Data.FwData.VersionSix.Software;
using Etw.Core.Api.WiFi.Data.FwData.VersionSix.Tlv;
using Etw.Core.WiFi.TypeFinder;

namespace Etw.Core.WiFi.DataCollector.DataProvider
{
    class RegionsEtwDataProvider<TFwTlvType, TRegionEntryType, TFwRegionHeaderType, TFwDataChunkType> : EtwDataProvider
        where TFwTlvType : FwTlvData
        where TRegionEntryType : RegionEntry, new()
        where TFwRegionHeaderType : FwRegionHeaderData
        where TFwDataChunkType : FwDataChunk
    {
        private static readonly int TlvSourcesCount;
        private int m_TlvSourcesCount;
        private const string TlvSourceCountName = "TlvSourcesCount";

        static RegionsEtwDataProvider()
        {
            // The default is 2 TLV sources per event; an integer TlvSourcesCount app setting in
            // the executing assembly's configuration overrides it.
            TlvSourcesCount = 2;
            var appSettings = ConfigurationManager.OpenExeConfiguration(Assembly.GetExecutingAssembly().Location).AppSettings.Settings;
            if (appSettings.AllKeys.Contains(TlvSourceCountName) && int.TryParse(appSettings[TlvSourceCountName].Value, out var count)) {
                TlvSourcesCount = count;
            }
        }

        internal RegionsEtwDataProvider(IEnumerable<IEtwBuffer> buffers, IGenericInfoTypeFinder typeFinder) : base(buffers, typeFinder)
        {
            // Per-instance copy of the count, decremented as TLV buffers join an event and reset
            // when one starts.
            m_TlvSourcesCount = TlvSourcesCount;
        }

        public override IDictionary<GenericDebugEventInfo, IDictionary<int, IEnumerable<GenericInfo>>> GetAllEvents()
        {
            var dictionary = new Dictionary<GenericDebugEventInfo, IDictionary<int, IEnumerable<GenericInfo>>>();
            var regionId = typeof(TFwRegionHeaderType).GetCustomAttribute<EventTypeAttribute>().Id;
            var dataChunkId = typeof(TFwDataChunkType).GetCustomAttribute<EventTypeAttribute>().Id;
            var tlvDataId = typeof(TFwTlvType).GetCustomAttribute<EventTypeAttribute>().Id;
            var swInfoId = typeof(YoyoDumpDeviceSwInfo).GetCustomAttribute<EventTypeAttribute>().Id;
            var sharedMemConfigId = typeof(SharedMemVersionSixConfigurationInfo).GetCustomAttribute<EventTypeAttribute>().Id;
            var regionEntryId = typeof(RegionEntry).GetCustomAttribute<EventTypeAttribute>().Id;
            GenericDebugEventInfo lastGenericDebugEventInfo = null;
            // Buffers before the first TLV buffer are skipped, since none of them has an event to
            // join.
            foreach (var etwBuffer in Buffers.SkipWhile(buffer => buffer.Id != tlvDataId).ToList()) {
                var type = TypeFinder.GetGenericInfoType(GenericInfoTypes, etwBuffer);
                if (type == null) {
                    continue;
                }
                var eventInfo = CreateInstanceSafe(type, etwBuffer);
                if (eventInfo == null) {
                    continue;
                }
                // If the first TLV buffer fails to resolve or to build an instance, non-TLV
                // buffers are skipped until a TLV buffer opens an event.
                if (etwBuffer.Id != tlvDataId && lastGenericDebugEventInfo == null) {
                    continue;
                }
                if (etwBuffer.Id == tlvDataId) {
                    if (lastGenericDebugEventInfo != null) {
                        if (m_TlvSourcesCount == 0) {
                            m_TlvSourcesCount = TlvSourcesCount;
                            createGenericDebugEventInfo();
                        }
                        else {
                            var tlvData = eventInfo as TFwTlvType;
                            var lastTlvData = dictionary[lastGenericDebugEventInfo][tlvDataId].Last() as TFwTlvType;
                            // A repeated source starts a new event; with a count of 2, sources A
                            // then A give two events, while A then B join one event and leave the
                            // count at 0, so the next TLV opens another event.
                            if (tlvData?.TlvSource == lastTlvData?.TlvSource) {
                                m_TlvSourcesCount = TlvSourcesCount;
                                createGenericDebugEventInfo();
                            }
                            else {
                                m_TlvSourcesCount--;
                                ((List<GenericInfo>) dictionary[lastGenericDebugEventInfo][tlvDataId])!.Add(eventInfo);
                            }
                        }
                    }
                    else {
                        createGenericDebugEventInfo();
                    }
                    
                    // Captures the current buffer and item: opens an event stamped with the
                    // buffer's SysDateTime, seeds its TLV list with this item, creates empty lists
                    // for the other kinds and uses up one source.
                    void createGenericDebugEventInfo()
                    {
                        lastGenericDebugEventInfo = new GenericDebugEventInfo(etwBuffer.SysDateTime);
                        dictionary[lastGenericDebugEventInfo] = new Dictionary<int, IEnumerable<GenericInfo>>
                        {
                            { tlvDataId, new List<GenericInfo> { eventInfo } },
                            { regionEntryId, new List<GenericInfo>() },
                            { swInfoId, new List<GenericInfo>() },
                            { sharedMemConfigId, new List<GenericInfo>() },
                        };
                        m_TlvSourcesCount--;
                    }
                }
                else if (etwBuffer.Id == regionId) {
                    // Each region header becomes a new entry in the newest event.
                    var regionEntry = new TRegionEntryType {
                        RegionHeader = eventInfo as TFwRegionHeaderType
                    };
                    ((List<GenericInfo>) dictionary[lastGenericDebugEventInfo][regionEntryId])!.Add(regionEntry);
                    if (dictionary[lastGenericDebugEventInfo].ContainsKey(tlvDataId)) {
                        // The entry's EventReason is copied onto every TLV item of the event and
                        // onto the event itself.
                        dictionary[lastGenericDebugEventInfo][tlvDataId].Cast<TFwTlvType>().ToList().ForEach(fwTlvData => {fwTlvData.EventReason = regionEntry.EventReason;});
                        if (lastGenericDebugEventInfo != null)
                            lastGenericDebugEventInfo.EventReason = regionEntry.EventReason;
                    }
                }
                else if (etwBuffer.Id == dataChunkId) {
                    var chunkData = eventInfo as TFwDataChunkType;
                    // A chunk joins the first entry whose TriggerId and header RegionId match its
                    // own; with no such entry, say when its region header has not yet been read,
                    // the chunk is dropped.
                    var regionEntry = (RegionEntry)dictionary[lastGenericDebugEventInfo][regionEntryId].Cast<TRegionEntryType>().FirstOrDefault(entry => entry.RegionHeader.TriggerId == chunkData!.TriggerId && entry.RegionHeader.YoyoHeader.RegionId == chunkData.RegionId);
                    if (regionEntry == null) continue;
                    regionEntry.InternalChunks.Add((FwDataChunk) chunkData);
                }
                else if (etwBuffer.Id == swInfoId) {
                    var systemDate = (eventInfo as YoyoDumpDeviceSwInfo).SystemTime;
                    // The event's SystemDateTime is overwritten only when the software info
                    // carries a system time.
                    if (lastGenericDebugEventInfo != null && systemDate != null)
                        lastGenericDebugEventInfo.SystemDateTime = (DateTime)systemDate;
                    ((List<GenericInfo>)dictionary[lastGenericDebugEventInfo][swInfoId])!.Add(eventInfo);
                }
                else if (etwBuffer.Id == sharedMemConfigId) {
                    ((List<GenericInfo>)dictionary[lastGenericDebugEventInfo][sharedMemConfigId])!.Add(eventInfo);
                }
            }
            // The grouped events are printed before being returned.
            PrintDictionary(dictionary);
            return dictionary;
        }
    }
}

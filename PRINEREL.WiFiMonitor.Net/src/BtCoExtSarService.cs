/*
 * Receives update events from one ETW provider in real time and keeps five running counters, which
 * it publishes as a JSON notification. The parameterless constructor starts an ETW session for the
 * provider and registers this object as its consumer. ConsumeData filters events by provider GUID
 * and hands the payload to HandleBtCoExtSarData. That method marshals the bytes into
 * BtCoExtSarData, checks the version and size, merges the values through updateBtCoExtSarCnt and
 * publishes the whole list. The go_online and go_offline channels start and stop collection, and
 * /device/init zeroes the counters. The five counter fields and the list hold the same objects, so
 * a change made through one is seen through the other.
 */
using Prinerel.Data.Notification;
using Etw.Core.Api.DataCollector.Factory;
using Etw.Core.Api.DataCollector.Generic.Configuration;
using Etw.Core.Api.DataCollector.RealTime;
using Etw.Core.Api.DataCollector.RealTime.Consumer;
using Etw.Core.Api.DataCollector.RealTime.Data;
using Etw.Core.Api.Logger.Data;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text.Json;
using PRINEREL.PcwData.Net.Data;
using WtfPlugin.Net.Api.Service;
using WtfPlugin.Net.Api.Service.Attributes;
using WtfPlugin.Net.Api.Service.Context;
using WtfPlugin.Net.Api.Service.Events.Publisher.Data;
using WtfPlugin.Net.Api.Service.Events.Subscriber.Attributes;
using WiFi.Core.Api.Oids.Sender.Imp;
using WiFi.Core.Api.Oids.Sender;

namespace PRINEREL.WiFiMonitor.Net.Service
{
    [ServiceBinding("btcoextsar")]
    public class BtCoExtSarService : IWtfService, IRealTimeDataConsumer
    {
        /// <summary>
        /// Null until OnServiceBind assigns it; the null-conditional calls make logging and
        /// publishing do nothing before then.
        /// </summary>
        private IServiceContext m_ServiceContext = null;
        /// <summary>
        /// Non-null only while collection runs: registerBtCoExtEtwEvent creates it only when it is
        /// null, and unRegisterBtCoExtEtwEvent clears it, so a go_online after go_offline builds a
        /// fresh session.
        /// </summary>
        private IRealTimeDataCollector m_btCoextSarRealTimeDataCollector;
        /// <summary>
        /// Set only by the parameterless constructor; with the other constructor it stays null, so
        /// registerBtCoExtEtwEvent gets no collector from the ?. call.
        /// </summary>
        private IDataCollectorFactory m_DataCollectorFactory;
        /// <summary>
        /// Holds the same five objects as the fields below, in the order dictate, step-up,
        /// step-down, limit A, limit B, which is also the order of the published JSON array.
        /// </summary>
        internal List<BtCoExtSarCounterData> m_btCoexSarCntList;

        internal BtCoExtSarCounterData m_btCoexSarStepUpCnt;
        internal BtCoExtSarCounterData m_btCoexSarStepDownCnt;
        internal BtCoExtSarCounterData m_btCoexSarDictateCnt;
        internal BtCoExtSarCounterData m_btCoexSarPowerLimitAntA;
        internal BtCoExtSarCounterData m_btCoexSarPowerLimitAntB;
        
        private const int BT_COEXT_SAR_ETW_EVT_ID_UPDATE = 7;
        private const int BT_COEXT_SAR_ETW_EVT_ID_DICTATE = 6;
        private const int BT_COEXT_SAR_ETW_EVT_ID_BT_STEP_UP = 4;
        private const int BT_COEXT_SAR_ETW_EVT_ID_BT_STEP_DOWN = 2;
        private const int BT_COEXT_SAR_ETW_EVT_ID_RESET = 0;
        private const int BT_COEXT_SAR_ONE_STEP = 1;

        /// <summary>
        /// Guards only the publish-and-log sequence in UserNotification.
        /// </summary>
        private readonly object m_UserNotificationLog = new object();
        /// <summary>
        /// Used both to configure the ETW session and to filter incoming events in ConsumeData.
        /// </summary>
        private static readonly Guid BtCoExtSarEtwGuid = Guid.Parse("60AF67B7-9AED-40DD-9C30-5FB78E5317F0");
        /// <summary>
        /// These display names become CounterName and so appear in the published JSON.
        /// </summary>
        private readonly string BT_STEP_UP = "BT step-up";
        private readonly string BT_STEP_DOWN = "BT step-down";
        private readonly string DICTATE = "Dictate";
        private readonly string SAR_LIMIT_A = "WiFi SAR Limit A [dBm]";
        private readonly string SAR_LIMIT_B = "WiFi SAR Limit B [dBm]";
        /// <summary>
        /// nameof yields the field's own name, and that string is used as the notification type.
        /// </summary>
        private string FW_NTFY_BT_COEX_SAR_UPDATE_REPORT = nameof(FW_NTFY_BT_COEX_SAR_UPDATE_REPORT);
        private ulong BT_COEXT_SAR_UPDATE_TIMER = 5;
        private readonly int CHAIN_MAX_NUM_API_D_VER_1 = 2;
        private readonly int BT_COEXT_SAR_UPDATE_VER = 1;
        /// <summary>
        /// An update with a smaller size field is dropped and logged as an error instead of being
        /// merged.
        /// </summary>
        private readonly int BT_COEXT_SAR_UPDATE_SIZE_VER_1 = 8;
        private readonly int OUTPUT_POWER_STEP = 8;
        
        private class _STATISTICS_FW_NTFY_BT_COEX_SAR_UPDATE_REPORT_S_VER_1
        {
            public ushort btCoexSarPowerLimit;
            public byte btCoexSarStepUpCnt;
            public byte btCoexSarStepDownCnt;
            public byte btCoexSarDictateCnt;
            public byte                                       reserved;
        }

        /// <summary>
        /// Creates the factory before BtCoExtSarSvcInit because registration needs it to build the
        /// collector; since no context is bound yet, a failure while starting the session here is
        /// caught but not logged.
        /// </summary>
        public BtCoExtSarService()
        {
            m_DataCollectorFactory = DataCollectorFactory.CreateNew();
            BtCoExtSarSvcInit();
        }

        /// <summary>
        /// Builds only the counters; no factory is created and no ETW session is started.
        /// </summary>
        public BtCoExtSarService(object obj)
        {
            BtCoExtSarCntInit();
        }

        /// <summary>
        /// Called by the collector for each event; locking on this serializes event handling with
        /// registerBtCoExtEtwEvent, and events from other providers are ignored.
        /// </summary>
        public void ConsumeData(IRealTimeData data)
        {
            lock (this)
            {
                if (data.ProviderGuid == BtCoExtSarService.BtCoExtSarEtwGuid)
                {
                    HandleBtCoExtSarData(data);
                }
            }
        }

        /// <summary>
        /// Replaces all five counters and the list with new zeroed objects, rather than resetting
        /// the existing ones, and returns the new list; a LastUpdateTimestamp of 0 marks a counter
        /// as never updated.
        /// </summary>
        private List<BtCoExtSarCounterData> BtCoExtSarCntInit()
        {
            m_btCoexSarDictateCnt = new BtCoExtSarCounterData
            {
                CounterName = DICTATE,
                RawValue = 0,
                ElapsedTimestamp = 0,
                LastUpdateTimestamp = 0
            };
            m_btCoexSarStepUpCnt = new BtCoExtSarCounterData
            {
                CounterName = BT_STEP_UP,
                RawValue = 0,
                ElapsedTimestamp = 0,
                LastUpdateTimestamp = 0
            };
            m_btCoexSarStepDownCnt = new BtCoExtSarCounterData
            {
                CounterName = BT_STEP_DOWN,
                RawValue = 0,
                ElapsedTimestamp = 0,
                LastUpdateTimestamp = 0
            };
            m_btCoexSarPowerLimitAntA = new BtCoExtSarCounterData
            {
                CounterName = SAR_LIMIT_A,
                RawValue = 0,
                ElapsedTimestamp = 0,
                LastUpdateTimestamp = 0
            };
            m_btCoexSarPowerLimitAntB = new BtCoExtSarCounterData
            {
                CounterName = SAR_LIMIT_B,
                RawValue = 0,
                ElapsedTimestamp = 0,
                LastUpdateTimestamp = 0
            };
            m_btCoexSarCntList = new List<BtCoExtSarCounterData>{
                    m_btCoexSarDictateCnt,
                    m_btCoexSarStepUpCnt,
                    m_btCoexSarStepDownCnt,
                    m_btCoexSarPowerLimitAntA,
                    m_btCoexSarPowerLimitAntB
                };
            return m_btCoexSarCntList;
        }

        private void BtCoExtSarSvcInit()
        {
            registerBtCoExtEtwEvent();
            BtCoExtSarCntInit();
        }
        /// <summary>
        /// Zeroes the existing objects in place, so the list and fields stay shared; the next
        /// update then treats every counter as a first update. Does nothing if the list was never
        /// built.
        /// </summary>
        private void resetBtCoExtSarCnt()
        {
            if (m_btCoexSarCntList != null ) {   
                foreach (var cnt in m_btCoexSarCntList)
                {
                    cnt.RawValue = 0;
                    cnt.LastUpdateTimestamp = 0;
                    cnt.ElapsedTimestamp = 0;
                }
            }
        }

        /// <summary>
        /// Does nothing while a collector exists. Exceptions from building or starting the session
        /// are caught and logged, but only once a context is bound.
        /// </summary>
        private void registerBtCoExtEtwEvent()
        {
            lock (this)
            {
                try
                {
                    if (m_btCoextSarRealTimeDataCollector == null)
                    {
                        var etwConfiguration = GetRealTimeDataConfiguration(BtCoExtSarEtwGuid);
                        m_btCoextSarRealTimeDataCollector = m_DataCollectorFactory?.GetRealTimeDataCollector(etwConfiguration);
                        m_btCoextSarRealTimeDataCollector?.StartCollecting(this);
                    }
                }
                catch (Exception e)
                {
                    m_ServiceContext?.Logger.Error(e.Message, 0);
                }
            }
        }

        /// <summary>
        /// Stops the session and clears the field so registerBtCoExtEtwEvent can start a new one;
        /// with no collector only the log line runs.
        /// </summary>
        public void unRegisterBtCoExtEtwEvent()
        {
            m_btCoextSarRealTimeDataCollector?.StopCollecting();
            m_btCoextSarRealTimeDataCollector = null;
            m_ServiceContext?.Logger.Info("unRegisterBtCoExtEtwEvent", 0);
        }

        /// <summary>
        /// Merges one update into the counters and returns the shared list. If the list or any
        /// counter is missing, it rebuilds them and returns the zeroed list without applying this
        /// update. Power limits are replaced, while step-up, step-down and dictate counts are added
        /// to running totals.
        /// </summary>
        internal List<BtCoExtSarCounterData> updateBtCoExtSarCnt(BtCoExtSarData updateData) {
            if (m_btCoexSarCntList == null || m_btCoexSarDictateCnt == null || m_btCoexSarStepUpCnt == null || m_btCoexSarStepDownCnt == null ||
                m_btCoexSarPowerLimitAntA == null || m_btCoexSarPowerLimitAntB == null) {
                return BtCoExtSarCntInit();
            }
            // The update timestamp is read as DateTime ticks in 100 ns units; here it only feeds
            // the log line.
            DateTime lastUpdate = new DateTime((long)updateData.btCoexSarUpdateTimestamp);
            m_ServiceContext?.Logger.Info($"lastUpdate: {lastUpdate.ToLocalTime()}", 0);
            // Limit A is stored on its first update or when the value differs; an unchanged value
            // keeps the earlier timestamp, so its elapsed time keeps growing.
            if (m_btCoexSarPowerLimitAntA.LastUpdateTimestamp == 0 || updateData.btCoexSarPowerLimitAntA != m_btCoexSarPowerLimitAntA?.RawValue) {
                m_btCoexSarPowerLimitAntA.RawValue = updateData.btCoexSarPowerLimitAntA;
                // If the update's timestamp is 0, LastUpdateTimestamp stays 0 and the next update
                // again counts as the first.
                m_btCoexSarPowerLimitAntA.LastUpdateTimestamp = updateData.btCoexSarUpdateTimestamp;
                m_ServiceContext?.Logger.Info($"UPDATED!! btCoexSarPowerLimitAntA: {updateData.btCoexSarPowerLimitAntA}", 0);
            } 
            if (m_btCoexSarPowerLimitAntB.LastUpdateTimestamp == 0 || updateData.btCoexSarPowerLimitAntB != m_btCoexSarPowerLimitAntB?.RawValue){
                m_btCoexSarPowerLimitAntB.RawValue = updateData.btCoexSarPowerLimitAntB;
                m_btCoexSarPowerLimitAntB.LastUpdateTimestamp = updateData.btCoexSarUpdateTimestamp;
                m_ServiceContext?.Logger.Info($"UPDATED!! btCoexSarPowerLimitAntB: {updateData.btCoexSarPowerLimitAntB}", 0);
            }
            // Counts are deltas added to the total, so a total of 3 and a report of 2 give 5. A
            // report of 0 changes nothing except on the first update, which stamps the counter
            // even though it adds 0.
            if (m_btCoexSarStepUpCnt.LastUpdateTimestamp == 0 || updateData.btCoexSarStepUpCnt != 0) {
                m_btCoexSarStepUpCnt.RawValue += updateData.btCoexSarStepUpCnt;
                m_btCoexSarStepUpCnt.LastUpdateTimestamp = updateData.btCoexSarUpdateTimestamp;
                m_ServiceContext?.Logger.Info($"UPDATED!! btCoexSarStepUpCnt: {updateData.btCoexSarStepUpCnt}", 0);
            }
            if (m_btCoexSarStepDownCnt.LastUpdateTimestamp == 0 || updateData.btCoexSarStepDownCnt != 0) {
                m_btCoexSarStepDownCnt.RawValue += updateData.btCoexSarStepDownCnt;
                m_btCoexSarStepDownCnt.LastUpdateTimestamp = updateData.btCoexSarUpdateTimestamp;
                m_ServiceContext?.Logger.Info($"UPDATED!! btCoexSarStepDownCnt: {updateData.btCoexSarStepDownCnt}", 0);
            }
            if (m_btCoexSarDictateCnt.LastUpdateTimestamp == 0 || updateData.btCoexSarDictateCnt != 0) {
                m_btCoexSarDictateCnt.RawValue += updateData.btCoexSarDictateCnt;
                m_btCoexSarDictateCnt.LastUpdateTimestamp = updateData.btCoexSarUpdateTimestamp;
                m_ServiceContext?.Logger.Info($"UPDATED!! btCoexSarDictateCnt: {updateData.btCoexSarDictateCnt}", 0);
            }
            // Elapsed time is the update timestamp minus each counter's last change, converted
            // from ticks to whole seconds: a gap of 50,000,000 ticks gives 5. Counters changed by
            // this update get 0, and counters never stamped keep their old value.
            foreach (var cnt in m_btCoexSarCntList) {
                if (cnt.LastUpdateTimestamp != 0) {
                    TimeSpan timeElapsed = TimeSpan.FromTicks((long)(updateData.btCoexSarUpdateTimestamp - cnt.LastUpdateTimestamp));
                    cnt.ElapsedTimestamp = (ulong)timeElapsed.TotalSeconds;
                }
            }
            return m_btCoexSarCntList;
        }

        private static RealTimeDataConfiguration GetRealTimeDataConfiguration(Guid EtwGuid)
        {
            // Builds a session that flushes its buffers every 100 ms; the name ends with the
            // current time to the millisecond, so sessions created in different milliseconds get
            // different names.
            return new RealTimeDataConfiguration
            {
                SessionConfiguration =
                {
                    BufferFlushTime = TimeSpan.FromMilliseconds(100),
                    SessionName = "prinerel-wifi-monitor" + $"{DateTime.Now:MM_dd_yyyy_HH_mm_ss_fff}",
                    FlushBufferMB = 0.5,
                    SessionBufferMB = 1
                },
                QueueConfiguration =
                {
                    FlushAllEventsOnDispose = false
                },
                ProvidersConfiguration = new List<ProviderConfiguration>
                {
                    new NonManifestProviderConfiguration
                    {
                        // An empty ignore list means no event ID of the provider is filtered out.
                        EventsToIgnore = Enumerable.Empty<int>(),
                        ProviderId = EtwGuid
                    },
                }
            };
        }

        /// <summary>
        /// Returns at once when the payload is shorter than the packed struct, which is 23 bytes
        /// (4+8+4+2+2+1+1+1). Updates with any version other than 1 are dropped without a log line.
        /// </summary>
        private void HandleBtCoExtSarData(IRealTimeData data)
        {
            GCHandle pinnedPacket = default;
            if (data.Data.Length < Marshal.SizeOf(typeof(BtCoExtSarData)))
            {
                return;
            }
            try
            {
                // Pinning stops the garbage collector from moving the array while Marshal reads
                // from its address.
                pinnedPacket = GCHandle.Alloc(data.Data, GCHandleType.Pinned);
                IntPtr packetPointer = pinnedPacket.AddrOfPinnedObject();
                BtCoExtSarData btCoExtSarUpdate = (BtCoExtSarData)Marshal.PtrToStructure(packetPointer, typeof(BtCoExtSarData));

                if (btCoExtSarUpdate.btCoexSarUpdateVersion == BT_COEXT_SAR_UPDATE_VER)
                {
                    // The size field must be at least 8 before the counters are taken.
                    if (btCoExtSarUpdate.btCoexSarUpdateSize >= BT_COEXT_SAR_UPDATE_SIZE_VER_1)
                    {
                        updateBtCoExtSarCnt(btCoExtSarUpdate);
                        // Publishes the entire list after each accepted update, not only the
                        // counters that changed.
                        UserNotification(FW_NTFY_BT_COEX_SAR_UPDATE_REPORT, JsonSerializer.Serialize(m_btCoexSarCntList));
                    }
                    else
                    {
                        m_ServiceContext.Logger.Error($"btCoexSarUpdateSize is incorrect: {btCoExtSarUpdate.btCoexSarUpdateSize}", 0);
                    }
                }
            }
            finally
            {
                pinnedPacket.Free();
            }
        }

        /// <summary>
        /// Publishes on the "ws" channel with the given type and payload; a publish failure is
        /// caught and logged with both strings and is not rethrown.
        /// </summary>
        private void UserNotification(string type, string data)
        {
            lock (m_UserNotificationLog)
            {
                try
                {
                    m_ServiceContext?.Publisher.PublishEvent(
                        new PublishEventData<PrinerelNotificationChannelData>()
                        {
                            EventChannelName = "ws",
                            Data = new PrinerelNotificationChannelData()
                            {
                                Data = new PrinerelNotificationData()
                                {
                                    NotificationType = type,
                                    NotificationData = data
                                }
                            }
                        });
                }
                catch (Exception)
                {
                    m_ServiceContext?.Logger.Error("Failed to raise user notification: " + type + ", " + data, 0);
                }
            }

        }

        /// <summary>
        /// Sequential layout with Pack = 1 means no padding: version at offset 0, timestamp at 4,
        /// size at 12, limit A at 16, limit B at 18, step-up at 20, step-down at 21, dictate at 22.
        /// The payload bytes must follow this layout.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        internal struct BtCoExtSarData
        {
            internal uint btCoexSarUpdateVersion;
            internal ulong btCoexSarUpdateTimestamp;
            internal uint btCoexSarUpdateSize;
            internal ushort btCoexSarPowerLimitAntA;
            internal ushort btCoexSarPowerLimitAntB;
            internal byte btCoexSarStepUpCnt;
            internal byte btCoexSarStepDownCnt;
            internal byte btCoexSarDictateCnt;
        }

        public void Dispose()
        {
            m_ServiceContext?.Logger.Info("Dispose", 0);
            // The collector started in the constructor would otherwise keep the host running.
            unRegisterBtCoExtEtwEvent();
        }

        /// <summary>
        /// Logs through the previous context, if any, before replacing it, so the first bind writes
        /// no log line.
        /// </summary>
        public void OnServiceBind(IServiceContext serviceContext)
        {
            m_ServiceContext?.Logger.Info("OnServiceBind", 0);
            m_ServiceContext = serviceContext;
        }

        /// <summary>
        /// Restarts collection after go_offline; does nothing if a collector is already running.
        /// </summary>
        [SubscribeChannel("go_online")]
        private void OnOnlineReceived(JObject data = null)
        {
            m_ServiceContext?.Logger.Info("Called OnOnlineReceived.", 0);
            registerBtCoExtEtwEvent(); }

        [SubscribeChannel("go_offline")]
        private void OnOfflineReceived(JObject data = null)
        {
            m_ServiceContext?.Logger.Info("Called OnOfflineReceived.", 0);
            unRegisterBtCoExtEtwEvent();
        }

        /// <summary>
        /// Zeroes the counters in place and leaves the ETW session running.
        /// </summary>
        [SubscribeChannel("/device/init")]
        internal void OnDeviceInitialized(JObject deviceInitData = null)
        {
            m_ServiceContext?.Logger.Info("Received OnDeviceInitialized event.", 0);
            resetBtCoExtSarCnt();
        }
    }
}

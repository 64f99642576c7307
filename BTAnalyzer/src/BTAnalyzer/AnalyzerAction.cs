/*
 * Decides, for one configured action group, whether a finished or timed-out flow should produce a
 * dump request. If so, it packs the event details into JSON and hands them to a consumer through a
 * shared queue. The owning flow thread sets the start time in milliseconds when a flow begins and
 * later calls ExecuteDumpIfNeeded. That method applies the RSSI threshold and the lower time
 * bound, and analyzerExecuteDump applies the upper bound before enqueuing and signalling the
 * event. getAnalyzerInfo builds a comma-separated summary line, used only when the logger is in
 * recursive mode.
 */
using System;
using System.Collections.Generic;
using TrinityContext;
using Newtonsoft.Json;
using System.Threading;


namespace BTAnalyzer
{
    /// <summary>
    /// A time window and dump trigger for one action group; only PRINERELTriggerBtDump is accepted.
    /// </summary>
    public class AnalyzerAction
    {
        private IServiceContext m_ServiceContext = null;
        /// <summary>
        /// Upper bound in milliseconds: a dump is queued only when the elapsed flow time is at most
        /// this value.
        /// </summary>
        public long timeLessThan = 0;
        /// <summary>
        /// Lower bound in milliseconds: elapsed time must exceed it, unless the caller asks to
        /// ignore it, as the timeout path does.
        /// </summary>
        public long timeGreaterThan = 0;

        public string PRINERELFolderName;
        public ActionType actionType = ActionType.NotAssigned;
        /// <summary>
        /// Flow start in milliseconds, not DateTime ticks, and 0 after a state-machine reset;
        /// ExecuteDumpIfNeeded subtracts it from the event time in milliseconds.
        /// </summary>
        private long startTicks = 0;
        /// <summary>
        /// Shared with the consumer of dump requests; each enqueue is followed by setting
        /// analyzerActionQueueNotEmptyEvent to wake it.
        /// </summary>
        private Queue<AnalyzerActionQueueInfo> analyzerActionQueue;
        private AutoResetEvent analyzerActionQueueNotEmptyEvent;
        /// <summary>
        /// Marker appended to the flow's sequence list whenever the dump path is taken, so the
        /// printed sequence shows where a dump was attempted.
        /// </summary>
        private readonly int DumpWRTID = 99;


        public void SetStartTime(long startTicks)
        {
            this.startTicks = startTicks;
        }
        public long GetStartTicks()
        {
            return startTicks;
        }


        /// <summary>
        /// Only the action string PRINERELTriggerBtDump is accepted; any other value throws before
        /// other fields are set, so every constructed instance has that action type.
        /// </summary>
        public AnalyzerAction(int timeLessThan, int timeGreaterThan, string action, string PRINERELFolderName,
                               Queue<AnalyzerActionQueueInfo> analyzerActionQueue,
                               AutoResetEvent analyzerActionQueueNotEmptyEvent,
                               IServiceContext serviceContext)
        {
            if (action == "PRINERELTriggerBtDump")
            {
                actionType = ActionType.PRINERELTriggerBtDump;
            }
            else
            {
                throw new Exception("EventAction, We only support action type PRINERELTriggerBtDump");
            }
            m_ServiceContext = serviceContext;
            this.timeLessThan = timeLessThan;
            this.timeGreaterThan = timeGreaterThan;
            this.analyzerActionQueue = analyzerActionQueue;
            this.analyzerActionQueueNotEmptyEvent = analyzerActionQueueNotEmptyEvent;
            this.PRINERELFolderName = PRINERELFolderName;
        }

        /// <summary>
        /// Builds one comma-separated record: version, analyzer, event, local time, then the
        /// collect flag, the within-upper-bound flag, elapsed, min and max. Both flags stay 0
        /// unless isPrinerelGreaterOnly is true. For example, true with elapsed 800 and
        /// timeLessThan 1000 gives 1 and 1, while elapsed 1200 gives 1 and 0.
        /// </summary>
        public string getAnalyzerInfo(long eventTicks, string analyzerName, string eventName, long elapsedMillisecondsTicks, bool isPrinerelGreaterOnly)
        {
            DateTime dateTime = new DateTime(eventTicks);
            ActionInfo actionInfo = new ActionInfo();
            actionInfo.TrinityFileInfo = TrinityFileInfo.trinityFileVersion;
            actionInfo.MachineName = Environment.MachineName;
            actionInfo.EventTime = dateTime.ToString("MM/dd/yyyy hh:mm:ss.fff tt");
            actionInfo.ElapsedMillisecondsTicks = elapsedMillisecondsTicks.ToString();
            actionInfo.MinTime = timeGreaterThan.ToString();
            actionInfo.MaxTime = timeLessThan.ToString();
            actionInfo.AnalyzerName = analyzerName.ToString();
            actionInfo.EventName = eventName.ToString();

            int isLessThanTimeLess = 0;
            int collectGroup = 0;
            if (isPrinerelGreaterOnly)
            {
                if (elapsedMillisecondsTicks <= timeLessThan) isLessThanTimeLess = 1;
                collectGroup = 1;
            }
            string result = actionInfo.TrinityFileInfo + ", " +
                            actionInfo.AnalyzerName + ", " +
                            actionInfo.EventName + ", " +
                            actionInfo.EventTime + "," +
                            string.Format("{0},{1}, {2}, {3}, {4}", collectGroup, isLessThanTimeLess, actionInfo.ElapsedMillisecondsTicks, actionInfo.MinTime, actionInfo.MaxTime);

            return result;
        }

        /// <summary>
        /// Second half of the time-window test: queues a dump only when elapsed time is at or below
        /// timeLessThan; the caller has already checked RSSI and the lower bound.
        /// </summary>
        public void analyzerExecuteDump(long eventTicks, string analyzerName, string eventName, 
            long elapsedMillisecondsTicks, int flowRssi, List<AnalyzerSequenceElapseTime> sequenceElapseTimeList,
            string profileName, UInt64 macAddress, UInt16 handleID, List<BTMSFTConnectionDevice> btBRIRATECConnectionList)
        {
            if (actionType == ActionType.PRINERELTriggerBtDump)
            {
                if (elapsedMillisecondsTicks <= timeLessThan)
                {
                    DateTime dateTime = new DateTime(eventTicks);
                    ActionInfo actionInfo = new ActionInfo();
                    actionInfo.TrinityFileInfo = TrinityFileInfo.trinityFileVersion;
                    actionInfo.MachineName = Environment.MachineName;
                    TimeZoneInfo myTimeZone = TimeZoneInfo.Local;
                    actionInfo.BaseUtcOffset = myTimeZone.BaseUtcOffset.ToString();
                    actionInfo.EventTime = dateTime.ToString("MM/dd/yyyy hh:mm:ss.fff tt");
                    actionInfo.ElapsedMillisecondsTicks = elapsedMillisecondsTicks.ToString();
                    actionInfo.MinTime       = timeGreaterThan.ToString();
                    actionInfo.MaxTime       = timeLessThan.ToString();
                    actionInfo.AnalyzerName  = analyzerName.ToString();
                    actionInfo.EventName     = eventName.ToString();
                    actionInfo.FlowRssi      = flowRssi.ToString();
                    actionInfo.sequenceElapseTimeList = sequenceElapseTimeList;
                    actionInfo.ProfileName = profileName;
                    // X4 pads to at least four uppercase hex digits, e.g. handle 42 becomes 002A;
                    // larger values keep all their digits.
                    actionInfo.MacAddress = macAddress.ToString("X4");
                    actionInfo.HandleID = handleID.ToString("X4");

                    List<BTDeviceInfo> deviceInfoList = new List<BTDeviceInfo>();
                    // Only devices marked connected are copied into the dump; the list is
                    // enumerated directly, so it must not be null here.
                    foreach (var device in btBRIRATECConnectionList)
                    {
                        if (device.connected)
                        {
                            var deviceInfo = new BTDeviceInfo();
                            deviceInfo.Address = device.Address.ToString("X4");
                            deviceInfo.szName = device.szName;
                            deviceInfo.isLE = device.LEDevice;
                            deviceInfoList.Add(deviceInfo);
                        }
                    }

                    actionInfo.ConnectedBTDevices = deviceInfoList;
                    string jsonActionInfo = JsonConvert.SerializeObject(actionInfo, Formatting.None);
                    AnalyzerActionQueueInfo analyzerInfo = new AnalyzerActionQueueInfo();
                    analyzerInfo.eventTicks = eventTicks;
                    analyzerInfo.actionType = this.actionType;
                    // The JSON is prefixed with a fixed header line, and the consumer receives
                    // this whole string as the action info.
                    analyzerInfo.ActionInfo = "***** Analyzer DUMP *****\n" + jsonActionInfo;
                    analyzerInfo.AnalyzerName = analyzerName;
                    analyzerInfo.PRINERELFolderName = PRINERELFolderName;
                    analyzerActionQueue.Enqueue(analyzerInfo);
                    // Set only after Enqueue, so the woken consumer finds this item already in the
                    // queue.
                    analyzerActionQueueNotEmptyEvent.Set();
                    m_ServiceContext.Logger.Debug(string.Format("EventAction: actionType:{0} elapsedMilliseconds:{1}, From:{2} to:{3} -> Trigger PRINEREL",
                        actionType.ToString(),
                        elapsedMillisecondsTicks,
                        timeGreaterThan,
                        timeLessThan));
                }
            }
        }

        /// <summary>
        /// Called by the flow thread for each action. Elapsed time is event milliseconds minus the
        /// start milliseconds: an event at 12,345,670,000 ticks is 1,234,567 ms, and with a start
        /// of 1,234,067 the elapsed time is 500. The m_ServiceContext parameter hides the field
        /// inside this method, so logging here uses the caller's context.
        /// </summary>
        public void ExecuteDumpIfNeeded(long eventTicks, string analyzerName, string eventName, 
            int flowRssi, int rssiThreshold, IServiceContext m_ServiceContext, List<int> sequenceList, 
            List<AnalyzerSequenceElapseTime> sequenceElapseTimeList, 
            bool ignoreTimeGreaterThan, string profileName, UInt64 macAddress, UInt16 handleID,
            List<BTMSFTConnectionDevice> btBRIRATECConnectionList)
        {
            long elapsedMillisecondsTicks = (eventTicks / TimeSpan.TicksPerMillisecond) - startTicks;
            m_ServiceContext.Logger.Debug(string.Format("exectionIfNeeded: {0}:{1} RSSI:{2} " +
                "EventAction: elapsedMilliseconds:{3}, From:{4} to:{5}", 
                analyzerName, eventName, flowRssi,elapsedMillisecondsTicks, timeGreaterThan, timeLessThan));

            bool isDumpAndPrinerelTriggered = false;


            // RSSI is checked first, so a weak signal blocks the dump even on the timeout path; an
            // RSSI equal to the threshold passes.
            if (flowRssi < rssiThreshold)
            {
                m_ServiceContext.Logger.Debug(string.Format("exectionIfNeeded: {0}:{1} RSSI:{2} Less than Threashold {3} -> will not dump",
                    analyzerName, eventName, flowRssi, rssiThreshold));
            }
            else if (ignoreTimeGreaterThan || elapsedMillisecondsTicks > timeGreaterThan)
            {
                analyzerExecuteDump(eventTicks, analyzerName, eventName, elapsedMillisecondsTicks, 
                    flowRssi, sequenceElapseTimeList, profileName, macAddress, handleID, btBRIRATECConnectionList);
                // Marked as triggered whenever this branch runs, even if analyzerExecuteDump then
                // finds elapsed above timeLessThan and queues nothing.
                isDumpAndPrinerelTriggered = true;
                sequenceList.Add(DumpWRTID);
            }

            // The cast requires the logger to be an AppLogger; the summary line is written only in
            // recursive mode.
            if (((AppLogger)m_ServiceContext.Logger).isRecursiveMode())
            {
                string result = getAnalyzerInfo(eventTicks, analyzerName, eventName, elapsedMillisecondsTicks, isDumpAndPrinerelTriggered);
                ((AppLogger)m_ServiceContext.Logger).DebugRecursiveMode(result, isDumpAndPrinerelTriggered, true);
            }
        }
    }
}

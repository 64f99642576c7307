/*
 * Runs one analyzer's flow detection on its own thread. Events arrive on a shared queue, are
 * filtered by MAC address and connection handle, and advance a linear state machine built from the
 * analyzer's configuration. When the last state is reached, or the gap between steps exceeds a
 * state's timeout, every configured action is asked whether to queue a dump.
 * StartAnalyzerFlowThread must run first: it creates the matcher, decodes the configuration, links
 * the reset state to the first event and starts the worker. StopAnalyzerFlowThread signals exit,
 * waits for the worker and logs the accumulated sequence.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using TrinityContext;
using Newtonsoft.Json;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace BTAnalyzer
{
    public class AnalyzerFlowThreadClass
    {
        private IServiceContext m_ServiceContext = null;

        /// <summary>
        /// Used as the flow RSSI after each reset and as the default when an RSSI cannot be read
        /// from an event.
        /// </summary>
        private readonly int FLOW_RSSI_INIT = 255;

        // Thread related
        private Thread listenThread;
        private AnalyzerFlowInfo analyzerInfo;

        /// <summary>
        /// The event currently being handled; HandleEvent and HandleAnalyzerActions read it rather
        /// than taking it as a parameter.
        /// </summary>
        private AnalyzerQueueInfo analyzerQueueInfo;
        private string analyzerName;

        private List<GeneralEvent> eventList = new List<GeneralEvent>();
        private List<AnalyzerAction> actionList = new List<AnalyzerAction>();
        /// <summary>
        /// Event names that reset the state machine whenever they pass the MAC and handle match.
        /// </summary>
        private List<string> resetEventList = new List<string>();
        /// <summary>
        /// Names of states marked NotInOrderAllowed; when such an event arrives out of order it is
        /// discarded instead of resetting the flow.
        /// </summary>
        private List<string> allowNotInOrderEventList = new List<string>();
        /// <summary>
        /// Cleared on every reset and seeded with a (0, 0) entry, then grows by one entry per
        /// recorded step.
        /// </summary>
        public List<AnalyzerSequenceElapseTime> sequenceElapseTimeList = new List<AnalyzerSequenceElapseTime>();
        /// <summary>
        /// Never cleared: it accumulates every flow's IDs, with 0 at each reset and 99 where a dump
        /// was attempted, and is printed when the thread stops.
        /// </summary>
        public List<int> sequenceList = new List<int>();
        private BtMatchMacHandle btMatchMacHandle = null;


        /// <summary>
        /// Sentinel state with sequence ID 0 whose next event is the first configured state;
        /// CurrentState returns here on every reset.
        /// </summary>
        private GeneralEvent ResetState = null;
        private GeneralEvent CurrentState;
        private DateTime eventDateTime;

        private bool ExitThread = false;

        long eventTicksMsec = 0;
        /// <summary>
        /// Set by the worker loop after each event to the current step's time, so
        /// HandleNextEventTimeout measures the gap since the last step; 0 means no step since reset.
        /// </summary>
        long eventPreviusTicksMsec = 0;
        /// <summary>
        /// Sequence ID of the last state switched to, used only in log text.
        /// </summary>
        int prevSequenceID = 0;
        int flowRssi = 0;

        public AnalyzerFlowThreadClass(IServiceContext serviceContext)
        {
            m_ServiceContext = serviceContext;
            ResetState = new GeneralEvent(m_ServiceContext);
        }

        /// <summary>
        /// Returns to the sentinel state. It resets each configured state, clears the matched MAC
        /// and handle, zeroes every action's start time and the previous step time, and restores
        /// the RSSI to 255. btMatchMacHandle must already exist, so this cannot run before
        /// StartAnalyzerFlowThread creates it.
        /// </summary>
        private void ResetStateMachine()
        {
            foreach (GeneralEvent ge in eventList)
            {
                ge.Reset();
            }
            CurrentState = ResetState;

            btMatchMacHandle.resetMacAddressAndHandle();

            sequenceElapseTimeList.Clear();
            sequenceElapseTimeList.Add(new AnalyzerSequenceElapseTime(0, 0));
            sequenceList.Add(0);
            foreach (AnalyzerAction action in actionList)
            {
                action.SetStartTime(0);
            }
            eventPreviusTicksMsec = 0;
            prevSequenceID = 0;
            flowRssi = FLOW_RSSI_INIT;
        }

        // this function is called before we are switching event according to BTAanlyzer Framework
        private void HandleNextEventTimeout()
        {
            // A timeout of 0 disables the check, and a previous time of 0 means no step since
            // reset. For example, a previous step at 1,000 ms, this event at 1,700 ms and a
            // timeout of 500 give a gap of 700, so the actions run with the lower time bound
            // ignored.
            if ((CurrentState.GetNextEventTimeout() != 0) && (eventPreviusTicksMsec != 0))
            {
                long timeElapse = (eventTicksMsec - eventPreviusTicksMsec);
                if (timeElapse > CurrentState.GetNextEventTimeout())
                {
                    // No profile name is passed here, and the connection list comes from a fresh
                    // BTMSFTConnections without calling getAllBTDevices.
                    HandleAnalyzerActions(true, null, new BTMSFTConnections().btMSFTConnectionList);
                }
                m_ServiceContext.Logger.Debug(string.Format("EventAction: HandleNextEventTimeout:{0} greater than{1}", timeElapse, CurrentState.GetNextEventTimeout()));
            }
        }


        // this function is called when we want to execute the dump and the PRINEREL
        private void HandleAnalyzerActions(bool ignoreTimeGreaterThan = false, string profileName = null, List<BTMSFTConnectionDevice> btBRIRATECConnectionList = null )
        {
            // Every action is offered the same current event; each applies its own RSSI and time
            // window and may queue its own dump.
            foreach (AnalyzerAction action in actionList)
            {
                action.ExecuteDumpIfNeeded(analyzerQueueInfo.eventTicks, analyzerName, analyzerQueueInfo.eventName, 
                    flowRssi, analyzerQueueInfo.analyzerGeneralConfig.RssiThreshold, m_ServiceContext,
                    sequenceList, sequenceElapseTimeList, ignoreTimeGreaterThan, profileName, 
                    btMatchMacHandle.macAddress, btMatchMacHandle.connectionHandle, btBRIRATECConnectionList);
            }
        }

        /// <summary>
        /// Stamps the flow start in milliseconds on every action; ExecuteDumpIfNeeded and
        /// HandleEvent measure elapsed time from it.
        /// </summary>
        private void AnalyzerActionsSetStartFlowTime()
        {
            foreach (AnalyzerAction action in actionList)
            {
                action.SetStartTime(eventTicksMsec);
            }
        }
        /// <summary>
        /// Records the step in both sequence lists and stamps the state's event time, which the
        /// worker loop copies into eventPreviusTicksMsec after the event.
        /// </summary>
        private void SwitchToNextState(GeneralEvent nextEvent, long elapseTime)
        {
            CurrentState = nextEvent;

            sequenceElapseTimeList.Add(new AnalyzerSequenceElapseTime(CurrentState.GetSequenctID(), elapseTime));
            sequenceList.Add(CurrentState.GetSequenctID());
            CurrentState.SetEventTime(eventTicksMsec);
        }

        /// <summary>
        /// Handles the dequeued event in a fixed order: global reset, analyzer name check, MAC and
        /// handle filter, configured reset events, then the transition. A valid next event
        /// advances, or is only recorded for StayInCurrentState. Reaching a state with no next
        /// event completes the flow, runs the actions and resets. Any other event is a retry, a
        /// restart at the first event, a discarded allowed out-of-order event, or a reset.
        /// </summary>
        private void HandleEvent()
        {
            string eventName = analyzerQueueInfo.eventName;

            // handle reset event here
            if (eventName == "ANALYZER_RESET_EVENT")
            {
                m_ServiceContext.Logger.Debug($"HandleEvent: Analyzer:{analyzerName} got ResetEvent: {eventName}");
                ResetStateMachine();
                return;
            }


            string stateInfo = string.Format("{0}[{1}]", CurrentState.GetEventInfo(), CurrentState.GetSequenctID());
            string stateInfoID = string.Format("[{0}]", prevSequenceID);
            eventDateTime = new DateTime(analyzerQueueInfo.eventTicks);
            // DateTime ticks are 100 ns, so dividing by TicksPerMillisecond gives milliseconds,
            // the unit of all stored times.
            eventTicksMsec = (analyzerQueueInfo.eventTicks) / TimeSpan.TicksPerMillisecond;


            string info1 = string.Format("HandleEvent Start: Analyzer:{0}   State:{1}[{2}]", analyzerName, CurrentState.GetEventName(), CurrentState.GetSequenctID());
            info1 = info1 + " Event:" + eventName +
                ", Time:" + eventDateTime.ToString("MM/dd/yyyy hh:mm:ss.fff tt");
            long timeElapse = 0;
            // Elapsed time is measured from the first action's flow start and stays 0 while in the
            // reset state.
            if (CurrentState.GetSequenctID() != 0)
                timeElapse = (eventTicksMsec - (actionList.FirstOrDefault().GetStartTicks()));
            info1 = info1 + string.Format(" elapsed(msec): {0} {1}", timeElapse, analyzerQueueInfo.eventTicks);
            m_ServiceContext.Logger.Debug(info1);
            // The exception is caught and logged by the worker loop, which then moves on to the
            // next event.
            if (analyzerName != analyzerQueueInfo.analyzerName)
            {
                throw new Exception("HandleEvent Start: " + analyzerName + " must equal to " + analyzerQueueInfo.analyzerName);
            }

            // Events whose MAC address or handle do not match are dropped without changing state.
            if (!btMatchMacHandle.MatchMacAddressAndHandle(analyzerQueueInfo.eventJsonData, analyzerName, eventName))
            {
                return;
            }

            if (resetEventList.Contains(eventName))
            {
                m_ServiceContext.Logger.Debug($"HandleEvent: Analyzer:{analyzerName} {stateInfoID} -> [0] State:{stateInfo} got ResetEvent: {eventName}");
                ResetStateMachine();
                return;
            }

            // Fail safe - and reset the state machine
            if (CurrentState.GetNextEvent() == null)
            {
                m_ServiceContext.Logger.Debug($"HandleEvent: Analyzer:{analyzerName} State:{stateInfo} Error: GetNextEvent = null, ResetState, That should not happend!!!");
                ResetStateMachine();
            }

            if (CurrentState.GetNextEvent().CheckEventNextValid(eventName))
            {
                // Set the start timestamp if it is first event detected
                if (CurrentState.GetSequenctID() == 0)
                {
                    AnalyzerActionsSetStartFlowTime();
                }
                else
                {
                    HandleNextEventTimeout();
                }

                if (btMatchMacHandle.isTelemetryEventContainRSSI(eventName))
                {
                    flowRssi = btMatchMacHandle.GetTelemetryEventRSSI(analyzerQueueInfo.eventJsonData, analyzerName, eventName, FLOW_RSSI_INIT);
                }

                btMatchMacHandle.setMacAddressAndHandle(analyzerQueueInfo.eventJsonData, analyzerName, eventName);

                string newStateInfo = null;
                string newStateInfoID = null;
                GeneralEvent debugEvent;
                // A StayInCurrentState event is added to the sequence lists, but CurrentState and
                // its event time do not change.
                if (CurrentState.GetNextEvent().StayInCurrentState())
                {
                    debugEvent = CurrentState.GetNextEvent();
                    sequenceElapseTimeList.Add(new AnalyzerSequenceElapseTime(debugEvent.GetSequenctID(), timeElapse));
                    sequenceList.Add(debugEvent.GetSequenctID());
                }
                else
                {
                    SwitchToNextState(CurrentState.GetNextEvent(), timeElapse);
                    debugEvent = CurrentState;
                }
                newStateInfo = string.Format("{0}[{1}]", debugEvent.GetEventInfo(), debugEvent.GetSequenctID());
                newStateInfoID = string.Format("[{0}]", debugEvent.GetSequenctID());

                // The last configured state has no next event, so reaching it completes the flow.
                if (CurrentState.GetNextEvent() == null)
                {
                    string profileName = null;
                    var connectedList = new BTMSFTConnections();
                    // Connected devices and the profile are queried only in realtime mode;
                    // otherwise profileName stays null.
                    if (analyzerInfo.realtime)
                    {

                        connectedList.getAllBTDevices(m_ServiceContext);
                        connectedList.getProfileName(m_ServiceContext, btMatchMacHandle.macAddress, ref profileName);
                    }
                    m_ServiceContext.Logger.Debug($"HandleEvent:" +
                        $"Analyzer:{analyzerName}, " +
                        $"RSSI {flowRssi}, " +
                        $"{stateInfoID} -> {newStateInfoID} " +
                        $"State:{newStateInfo}" +
                        $"elapsed(msec):{timeElapse} Time:{eventDateTime.ToString("MM/dd/yyyy hh:mm:ss.fff tt")} Profile: {profileName} - Flow Completed" );
                    // Actions run before the reset because the reset zeroes the start times and
                    // clears the MAC and handle they use.
                    HandleAnalyzerActions(false, profileName, connectedList.btMSFTConnectionList);
                    ResetStateMachine();
                }
                else
                {
                    m_ServiceContext.Logger.Debug($"HandleEvent:Analyzer:{analyzerName}, " +
                        $"{stateInfoID} -> {newStateInfoID} " +
                        $"Switch state from: {stateInfo} to {newStateInfo}, " +
                        $"Time:{eventDateTime.ToString("MM/dd/yyyy hh:mm:ss.fff tt")} elapsed(msec):{timeElapse}");
                    prevSequenceID = debugEvent.GetSequenctID();
                }
            }
            else
            {
                // Event Found is the same event name of CurrentState
                if (eventName == CurrentState.GetEventName() && CurrentState.GetRetryAllowed())
                {
                    SwitchToNextState(CurrentState, timeElapse);
                    m_ServiceContext.Logger.Debug($"HandleEvent: Analyzer:{analyzerName}, " +
                        $"{stateInfoID} -> {stateInfoID} {stateInfo} State:{stateInfo} Event:{eventName} concurrent event and it is allowed");
                }
                // Event Found is the 1st event in the Flow so need to reset and go to that state
                else if (eventName == ResetState.GetNextEvent().GetEventName())
                {
                    // We need to check here to see if the current state and the 1st event was already assert then dont treat as an out-of-order orerd
                    // But instead we need to treat it as a new flow
                    if ((CurrentState.GetEventName() != ResetState.GetNextEvent().GetEventName()) && allowNotInOrderEventList.Contains(eventName))
                    {
                        m_ServiceContext.Logger.Debug($"HandleEvent:{analyzerName}, " +
                        $"{stateInfoID} -> {stateInfoID} State:{stateInfo} Event:{eventName} " +
                        $"- Out of Order Event, Allow Event Defined - Discard it!!!" );
                        return;
                    }
                    // Reset first, then take RSSI and MAC from this event, enter state 1 with
                    // elapsed 0 and stamp a new start time.
                    ResetStateMachine();
                    if (btMatchMacHandle.isTelemetryEventContainRSSI(eventName))
                    {
                        flowRssi = btMatchMacHandle.GetTelemetryEventRSSI(analyzerQueueInfo.eventJsonData, analyzerName, eventName, FLOW_RSSI_INIT);
                    }
                    btMatchMacHandle.setMacAddressAndHandle(analyzerQueueInfo.eventJsonData, analyzerName, eventName);
                    SwitchToNextState(ResetState.GetNextEvent(), 0);
                    m_ServiceContext.Logger.Debug($"HandleEvent: Analyzer:{analyzerName}, " +
                        $"{stateInfoID} -> [1] State:{stateInfo} Event:{eventName} is the 1st in the flow -> move to state 1");
                    AnalyzerActionsSetStartFlowTime();
                }
                else
                {
                    // Any other unexpected event is discarded if it is allowed out of order;
                    // otherwise the flow is abandoned.
                    if (allowNotInOrderEventList.Contains(eventName))
                    {
                        m_ServiceContext.Logger.Debug($"HandleEvent:{analyzerName}, " +
                        $"{stateInfoID} -> {stateInfoID} State:{stateInfo} Event:{eventName} " +
                        $"- Out of Order Event, Allow Event Defined - Discard it!!!" );
                        return;
                    }
                    m_ServiceContext.Logger.Debug($"HandleEvent:{analyzerName}, " +
                        $"{stateInfoID} -> [0] State:{stateInfo} Event:{eventName} " +
                        $"- Out of Order Event, Reset State machine");
                    ResetStateMachine();
                }
                
            }
        }

        /// <summary>
        /// Waits for the producer's signal, then drains the whole queue while holding its lock, so
        /// several events posted before one wake-up are all handled. After each event, even one
        /// whose handling threw, the current state's time becomes the previous step time. The exit
        /// flag is checked only after draining, and the reply event is set after each batch except
        /// the last.
        /// </summary>
        private void AnalyzerFlowThread()
        {
            while (true)
            {
                analyzerInfo.queueNotEmptyEvent.WaitOne();
                lock (analyzerInfo.flowQueue)
                {
                    if ((analyzerInfo.flowQueue.Count == 0) && !ExitThread)
                        m_ServiceContext.Logger.Debug("AnalyzerFlowThread: Count == 0 - should not happend");

                    while (analyzerInfo.flowQueue.Count != 0)
                    {
                        analyzerQueueInfo = analyzerInfo.flowQueue.Dequeue();
                        try
                        {
                            HandleEvent();
                        }
                        catch (Exception e)
                        {
                            m_ServiceContext.Logger.Debug("AnalyzerFlowThread: Exception caught during HandleFlow " + e);
                            m_ServiceContext.Logger.Debug("AnalyzerFlowThread: Exception Line :" + analyzerQueueInfo.eventJsonData);
                        }
                        eventPreviusTicksMsec = CurrentState.GetEventTime();
                    }
                }

                if (ExitThread)
                    return;
                analyzerInfo.queueReplyNotEmptyEvent.Set();
            }
        }



        /// <summary>
        /// Order matters: the matcher must exist before ResetStateMachine, and DecodeAnalyzer must
        /// fill eventList before the sentinel is linked to its first entry.
        /// </summary>
        public void StartAnalyzerFlowThread(AnalyzerFlowInfo analyzerFlowInfo)
        {
            btMatchMacHandle = new BtMatchMacHandle(analyzerFlowInfo.BTEventConfigJson, m_ServiceContext);

            analyzerInfo = analyzerFlowInfo;

            DecodeAnalyzer();
            PrintAnlayzer();

            ResetState.SetEventName("Reset Event");
            ResetState.SetNextEvent(eventList.FirstOrDefault());
            ResetStateMachine();

            listenThread = new Thread(AnalyzerFlowThread);
            listenThread.Start();
        }


       

        /// <summary>
        /// Setting ExitThread before signalling makes the woken worker return after draining, and
        /// Join blocks until it has.
        /// </summary>
        public void StopAnalyzerFlowThread()
        {
            m_ServiceContext.Logger.Info("StopAnalyzerFlowThread: Start --- Analyzer:" + analyzerName);
            ExitThread = true;
            analyzerInfo.queueNotEmptyEvent.Set();
            listenThread.Join();
            string sequenceToPrint = analyzerName + ",";
            foreach (int id in sequenceList)
            {
                sequenceToPrint += string.Format("{0},", id);
            }
            m_ServiceContext.Logger.Debug("StopAnalyzerFlowThread: allSequences:" + sequenceToPrint);
            m_ServiceContext.Logger.Info("StopAnalyzerFlowThread: Stop --- Analyzer:" + analyzerName);

        }

        private void PrintAnlayzer()
        {
            foreach (GeneralEvent ge in eventList)
            {
                ge.Print();
            }
        }

        /// <summary>
        /// Builds actions, reset events and chained states from the flow configuration. Sequence
        /// IDs start at 1 and increase for each state and each group child. For example, A, a group
        /// of B and C, then D get 1, 2 for the group, 3 and 4, then 5. Each state becomes the next
        /// event of the one before, so the last has none.
        /// </summary>
        private void DecodeAnalyzer()
        {
            analyzerName = analyzerInfo.analyzerName;

            // 1. Load Actions
            foreach (BTAnalyzerYaml.ActionGroup ag in analyzerInfo.analyzerFlowConfig.ActionGroups)
            {
                // The constructor throws for any action other than PRINERELTriggerBtDump, which
                // stops the decode.
                AnalyzerAction action = new AnalyzerAction(ag.TimeLessThan, ag.TimeGreaterThan, ag.Action, ag.PRINERELFolderName,
                    analyzerInfo.analyzerActionQueue, analyzerInfo.analyzerActionQueueNotEmptyEvent, m_ServiceContext);
                actionList.Add(action);
            }

            // 2. Load Reset Events
            if (analyzerInfo.analyzerFlowConfig.AnalyzerResetEvents != null)
            {
                foreach (BTAnalyzerYaml.AnalyzerEvent ae in analyzerInfo.analyzerFlowConfig.AnalyzerResetEvents)
                {
                    resetEventList.Add((string)ae.Event);
                }
            }

            // 3. Load State Machine
            GeneralEvent previousEvent = null;
            int sequenceID = 1;
            foreach (BTAnalyzerYaml.AnalyzerEvent ae in analyzerInfo.analyzerFlowConfig.AnalyzerEvents)
            {
                // This is a String only example
                if (ae.Event.GetType() == typeof(string))
                {
                    GeneralEvent generalEvent = new GeneralEvent(m_ServiceContext);
                    generalEvent.SetRetryAllowed(ae.RetryEventAllowed);
                    generalEvent.SetNextEventTimeout(ae.NextEventTimeout);
                    generalEvent.SetSequenctID(sequenceID++);
                    generalEvent.SetEventName((string)ae.Event);
                    generalEvent.SetNotInOrderAllowed(ae.NotInOrderAllowed);
                    if (generalEvent.GetNotInOrderAllowed())
                    {
                        allowNotInOrderEventList.Add((string)ae.Event);
                    }
                    if (previousEvent != null)
                    {
                        previousEvent.SetNextEvent(generalEvent);
                    }
                    previousEvent = generalEvent;
                    eventList.Add(generalEvent);
                }
                else if (ae.Event.GetType() == typeof(JObject))
                {
                    GeneralEvent generalEvent = new GeneralEvent(m_ServiceContext);
                    generalEvent.SetSequenctID(sequenceID++);
                    JToken token = ((JObject)ae.Event)["GroupOrEvent"];
                    if (token != null)
                    {
                        generalEvent.SetOrGroupEvent(true);
                    }
                    else
                    {
                        token = ((JObject)ae.Event)["GroupAndEvent"];
                        if (token != null)
                        {
                            generalEvent.SetAndGroupEvent(true);
                        }
                        else
                        {
                            throw new Exception("DecodeAnalyzer: Decode btAnalyzer Event in analyzer GroupEvent canb be GroupAndEvent or GroupOrEvent");
                        }
                    }

                    // Every child needs an Event name; a child without one throws.
                    foreach (JToken childEventToken in (JArray)token)
                    {
                        GeneralEvent childGeneralEvent = new GeneralEvent(m_ServiceContext);
                        if (childEventToken["Event"] != null)
                        {
                            childGeneralEvent.SetEventName((string)childEventToken["Event"]);
                            childGeneralEvent.SetSequenctID(sequenceID++);

                        }
                        else
                        {
                            throw new Exception($"DecodeAnalyzer: Decode btAnalyzer Event in analyzerGroupEvent  {childEventToken["Event"]}");
                        }
                        generalEvent.AddChildEvent(childGeneralEvent);
                    }
                    if (previousEvent != null)
                    {
                        previousEvent.SetNextEvent(generalEvent);
                    }
                    previousEvent = generalEvent;
                    eventList.Add(generalEvent);
                }
                else
                {
                    throw new Exception($"DecodeAnalyzer: Decode btAnalyzer Event element cannot be {ae.Event.GetType()}");
                }
            }
        }
    }
}

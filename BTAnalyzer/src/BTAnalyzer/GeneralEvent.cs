/*
 * A node in an event-sequence description: either a single event matched by name, or a group of
 * child events with OR or AND meaning, linked to the following node through NextEvent. A group
 * keeps the full ChildEvents list and an ActiveChildEvents list of children still awaited. Reset
 * must run before a group is checked, because the active list starts empty. An OR group accepts
 * any active child without using it up. An AND group removes each child it matches, and
 * StayInCurrentState reports whether any remain. The sequence ID, timeout, retry and order flags
 * and the event time are only stored here for callers.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace BTAnalyzer
{
    public class GeneralEvent
    {
        private TrinityContext.IServiceContext m_ServiceContext;
        private List<GeneralEvent> ChildEvents = new List<GeneralEvent>(); // only set when it is a group event
        private List<GeneralEvent> ActiveChildEvents = new List<GeneralEvent>(); // only active when it is a group event
        private string EventName = null; // only set when it is not a group Event (a single event)
        private GeneralEvent NextEvent = null; // set for both single or group event

        private bool isGroupOrEvent = false;
        private bool isGroupAndEvent = false;

        private int SequenctID = 0;

        bool RetryEventAllowed = false;
        bool NotInOrderAllowed = false;

        int NextEventTimeout = 0;
        long EventTime = 0;

        public GeneralEvent(TrinityContext.IServiceContext serviceContext)
        {
            m_ServiceContext = serviceContext;
        }
        /// <summary>
        /// A group lists only its children's names, each followed by a comma, such as "GroupAnd: A,
        /// B,". A child that is itself a group contributes an empty name.
        /// </summary>
        public string GetEventInfo()
        {
            if(! isGroupEvent())
            {
                return "Single:" + EventName;
            } else
            {
                string eventInfo = "GroupOr:";
                if(isGroupAndEvent)
                    eventInfo = "GroupAnd:";
                foreach (GeneralEvent childEvent in ChildEvents)
                {
                    eventInfo = eventInfo + " " + childEvent.EventName + ",";
                }
                return eventInfo;
            }
        }

        /// <summary>
        /// The child is removed inside the foreach but the method returns at once, so the
        /// enumeration never continues over the changed list. Example with AND group A,B after
        /// Reset: "A" gives true and leaves [B], a second "A" gives false, and "B" gives true and
        /// leaves it empty. With duplicate child names, only the first is removed per match.
        /// </summary>
        public bool CheckEventNextValid(string eventName)
        {
            if (isGroupEvent())
            {
                foreach( GeneralEvent childEvent in ActiveChildEvents)
                {
                    if( childEvent.EventName ==  eventName)
                    {
                        if (isGroupAndEvent)
                        {
                            ActiveChildEvents.Remove(childEvent);
                        }
                        return true;
                    }
                }
                return false;
            } else
            {
                return EventName == eventName;
            }
        }
        public void Reset()
        {
            if (isGroupEvent())
            {
                // ToList makes a copy, so removals during matching never shrink ChildEvents and
                // the next Reset restores every child.
                ActiveChildEvents = ChildEvents.ToList();
            }
        }

        public void Print()
        {
            if (isGroupEvent())
            {
                if (isGroupAndEvent)
                    m_ServiceContext.Logger.Debug("Group And Event Start",0);
                else
                    m_ServiceContext.Logger.Debug("Group Or Event Start",0);
                foreach (GeneralEvent childEvent in ChildEvents)
                {
                    childEvent.Print();
                }
                m_ServiceContext.Logger.Debug("Group Event End",0);
            }
            else
            {
                m_ServiceContext.Logger.Debug("GeneralEvent print: Event " + EventName,0);
            }
        }
        public void AddChildEvent(GeneralEvent validEvent)
        {
            ChildEvents.Add(validEvent);
        }

        public void SetSequenctID(int sequenctID)
        {
            SequenctID = sequenctID;
        }

        public int GetSequenctID()
        {
            return SequenctID;
        }

        public void SetNextEventTimeout(int nextEventTimeout)
        {
            NextEventTimeout = nextEventTimeout;
        }
        public int GetNextEventTimeout()
        {
            return NextEventTimeout;
        }
        /// <summary>
        /// Both group flags can be set at once; whenever isGroupAndEvent is true, the AND behaviour
        /// wins in matching, info text and printing.
        /// </summary>
        public void SetOrGroupEvent(bool isGroupOrEvent)
        {
            this.isGroupOrEvent = isGroupOrEvent;
        }
        public void SetAndGroupEvent(bool isGroupAndEvent)
        {
            this.isGroupAndEvent = isGroupAndEvent;
        }

        public bool isGroupEvent() {
            if (isGroupOrEvent || isGroupAndEvent)
                return true;

            return false; 
        }

        // between two events in the same group, it is in group and and not all completed
        public bool StayInCurrentState()
        {
            if (isGroupAndEvent && ActiveChildEvents.Count!= 0)
                return true;

            return false;
        }
        public GeneralEvent GetNextEvent()
        {
            return NextEvent;
        }

        public void SetNextEvent(GeneralEvent nextEvent)
        {
            NextEvent = nextEvent;
        }

        public void SetEventName(string eventName)
        {
            EventName = eventName;
        }

        public string GetEventName()
        {
            return EventName;
        }

        /// <summary>
        /// Only the exact lowercase text "true" enables retry; "True" or null gives false.
        /// </summary>
        public void SetRetryAllowed(string retryEventAllowed)
        {
            if(retryEventAllowed =="true")
                RetryEventAllowed = true;
            else
                RetryEventAllowed= false;
        }

        public bool GetRetryAllowed()
        {
            return RetryEventAllowed;
        }

        /// <summary>
        /// Uses the same exact-"true" rule as SetRetryAllowed.
        /// </summary>
        public void SetNotInOrderAllowed(string notInOrderAllowed)
        {
            if (notInOrderAllowed == "true")
                NotInOrderAllowed = true;
            else
                NotInOrderAllowed = false;
        }

        public bool GetNotInOrderAllowed()
        {
            return NotInOrderAllowed;
        }

        public void SetEventTime(long eventTime)
        {
            EventTime= eventTime;
        }

        public long GetEventTime()
        {
            return EventTime;
        }
    }
}

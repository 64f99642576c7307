/*
 * Maps an incoming JSON event record to the event name the analyzers should see. ParseEventCheck
 * reads the top-level EventName, SystemTime and Data fields, then picks the first override entry
 * whose original name matches. ParseEvents tries that entry's candidates in order, and
 * MatchEventFilter checks each candidate's filters against Data through getEventFilterValue. The
 * first candidate whose filters all pass supplies the new name; otherwise the entry's default name
 * or the original name is returned.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Linq;
using BTAnalyzerYaml;
using TrinityContext;
using System.Text.RegularExpressions;

namespace BTAnalyzer
{
    public class ParseEvent : IParseEvent
    {
        private IServiceContext m_ServiceContext;
        public ParseEvent(IServiceContext serviceContext)
        {
            this.m_ServiceContext = serviceContext;
        }
        /// <summary>
        /// Lists the filter kinds in the same order as the numeric FilterKeyType codes 0 to 5.
        /// MatchEventFilter switches on those integers, not on these members.
        /// </summary>
        public enum ParseEventTypeEnum
        {
            Exist,
            Equals,
            StartsWith,
            Contains,
            EndsWith,
            RegEx
        };

        /// <summary>
        /// Returns the possibly renamed event name and hands SystemTime and the Data text back
        /// through the ref parameters. A missing EventName yields null, and a missing SystemTime or
        /// Data leaves that ref argument at the caller's value. A SystemTime that is not an integer
        /// makes Int64.Parse throw.
        /// </summary>
        public string ParseEventCheck(string jsonData, ref long eventTicks, ref string newJsonData, OverrideFilters overrideFilters, bool isRealTime)
        {
            string EventName = null;
            JObject jsonObject = JsonConvert.DeserializeObject<JObject>(jsonData);
            foreach (var item in jsonObject)
            {
                if (item.Key == "EventName")
                {
                    EventName = item.Value.ToString();
                }
                else if (item.Key == "SystemTime")
                {
                    eventTicks = Int64.Parse(item.Value.ToString());
                }
                else if (item.Key == "Data")
                {
                    // Data is stored as text, and getEventFilterValue parses it again as a JSON
                    // object when filters run.
                    newJsonData = item.Value.ToString();
                }
            }
            // Only the first override entry whose OriginalEventName equals the event name is used,
            // because that branch either returns or breaks. Example: EventName "Disconnect" with
            // Data {"Reason":"Timeout"}, and a candidate "DisconnectTimeout" requiring Reason
            // Equals "Timeout", returns "DisconnectTimeout". If Reason were "Other", the
            // DefaultEventName is returned when it is set, and "Disconnect" otherwise.
            foreach (OverrideEvents overrideEvent in overrideFilters.OverrideEvents)
            {
                if (EventName == overrideEvent.OriginalEventName)
                {
                    m_ServiceContext.Logger.Info("ParseEventCheck: ----  Found Event that need to be overrided: " + EventName + " ----");
                    var overrideEventName = ParseEvents(newJsonData, overrideEvent.NewEvents);
                    if (overrideEventName != null)
                    {
                        m_ServiceContext.Logger.Debug("ParseEventCheck: ----  overrided Event: Before " + EventName + " , After " + overrideEventName);
                        return overrideEventName;
                    }
                    else
                    {
                        if (overrideEvent.DefaultEventName != null)
                        {
                            m_ServiceContext.Logger.Debug("ParseEventCheck: ----  overrided Event: Before " + EventName + " , After " + overrideEvent.DefaultEventName);
                            return overrideEvent.DefaultEventName;
                        }
                        break;
                    }
                }
            }
            // isRealTime only chooses the log level of this message.
            if (isRealTime)
                m_ServiceContext.Logger.Debug("ParseEventCheck: No overrided Event for " + EventName);
            else
                m_ServiceContext.Logger.Info("ParseEventCheck: No overrided Event for " + EventName);

            return EventName;
        }

        /// <summary>
        /// Returns the name from the first candidate, in array order, whose filters all match, so
        /// earlier candidates take priority. Returns null when none match or the array is empty.
        /// </summary>
        public string ParseEvents(string compareStr, NewEvents[] NewEvents)
        {
            String newEventName = null;

            foreach (NewEvents newEvent in NewEvents)
            {
                newEventName = MatchEventFilter(compareStr, newEvent);
                if (newEventName != null)
                {
                    break;
                }
            }
            return newEventName;
        }
        /// <summary>
        /// Only top-level keys of compareStr are searched, and the value comes back in its string
        /// form. An empty string signals "not found", so a key whose value is itself empty is
        /// treated as missing by MatchEventFilter.
        /// </summary>
        public string getEventFilterValue(string compareStr, string filterKeyName)
        {
            m_ServiceContext.Logger.Info("getEventFilterValue: look for key " + filterKeyName + " in " + compareStr);
            string FilterKeyValue = "";
            JObject jsonObject = JsonConvert.DeserializeObject<JObject>(compareStr);
            foreach (var item in jsonObject)
            {
                if (item.Key == filterKeyName)
                {
                    FilterKeyValue = item.Value.ToString();
                    m_ServiceContext.Logger.Info("getEventFilterValue: found key " + FilterKeyValue);
                    return FilterKeyValue;
                }
            }
            m_ServiceContext.Logger.Info("getEventFilterValue: NOT found key " + FilterKeyValue + " in " + compareStr);
            return "";
        }
        /// <summary>
        /// Every filter of the candidate must pass (logical AND), and the loop stops at the first
        /// missing key or failed filter. A candidate with no filters never matches, because
        /// newEventMatch stays false.
        /// </summary>
        private string MatchEventFilter(string compareStr, NewEvents newEvent)
        {
            String newEventName = null;
            Boolean newEventMatch = false;
            foreach (EventFilters eventFilter in newEvent.EventFilters)
            {
                newEventMatch = false;
                m_ServiceContext.Logger.Info($"MatchEventFilter: try to much {newEvent.EventFilters} in {eventFilter.FilterKeyName},{eventFilter.FilterKeyType},{eventFilter.FilterKeyVal}");
                var getFilterValue = getEventFilterValue(compareStr, eventFilter.FilterKeyName);
                //if key = "" it means the filter key name did not found in the event, so break the loop
                if (getFilterValue == "")
                {
                    break;
                }
                // Example: the value "connection_timeout" passes StartsWith "connection" and
                // Contains "time" but fails EndsWith "connection". An unknown code throws
                // ArgumentOutOfRangeException, which propagates out of ParseEventCheck.
                switch (eventFilter.FilterKeyType)
                {
                    case 0:     //FilterKeyType.Exist
                        {
                            // Reaching this case already means the key exists with a non-empty
                            // value.
                            newEventMatch = true;
                            break;
                        }
                    case 1:     //FilterKeyType.Equals
                        {
                            if (getFilterValue == eventFilter.FilterKeyVal)
                                newEventMatch = true;
                            break;
                        }
                    case 2:     //FilterKeyType.StartsWith
                        {
                            if (getFilterValue.StartsWith(eventFilter.FilterKeyVal))
                                newEventMatch = true;
                            break;
                        }
                    case 3:     //FilterKeyType.Contains
                        {
                            if (getFilterValue.Contains(eventFilter.FilterKeyVal))
                                newEventMatch = true;
                            break;
                        }
                    case 4:     //FilterKeyType.EndsWith
                        {
                            if (getFilterValue.EndsWith(eventFilter.FilterKeyVal))
                                newEventMatch = true;
                            break;
                        }
                    case 5:     //FilterKeyType.RegEx
                        {
                            Match m;
                            // Regex.Match is unanchored, so the pattern can match anywhere in the
                            // value unless it uses ^ or $.
                            m = Regex.Match(getFilterValue, eventFilter.FilterKeyVal);
                            if (m.Success)
                                newEventMatch = true;
                            break;
                        }
                    default:
                        {
                            throw new ArgumentOutOfRangeException();
                        }
                }

                //this means that one of the filters did not match. so break the loop
                if (newEventMatch == false)
                {
                    break;
                }
            }
            if (newEventMatch)
            {
                newEventName = newEvent.NewEventName;
                m_ServiceContext.Logger.Info($"MatchEventFilter: Match found newEvent = {newEventName}");
                return newEventName;
            }
            return newEventName;
        }
    }
}

/*
 * Holds the event classification settings read from BTEventConfig.json and answers questions about
 * single event names. The BTEventConfig class mirrors the JSON. BtEventConfig deserialises it once
 * in its constructor, turns the two start-position lists into dictionaries, and answers the other
 * questions with Contains on the decoded lists. All matching is exact and case-sensitive.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using System.Diagnostics.Eventing.Reader;

namespace BTAnalyzer
{
    public class StartPositionEntry
    {
        public string Event { get; set; }
        public int StartPosition { get; set; }
    }
    /// <summary>
    /// Property names must match the JSON keys. A key missing from the JSON leaves its list null.
    /// </summary>
    public class BTEventConfig
    {
        public List<String> telemetryEventContainRSSIList { get; set; }
        public List<String> macOnlyTelemetryEventList { get; set; }
        public List<String> macHandleHCIEventList { get; set; }
        public List<String> macOnlyHCIEventList { get; set; }
        public List<String> handleOnlyHCIEventList { get; set; }

        public List<StartPositionEntry> macStartPositionList { get; set; }
        public List<StartPositionEntry> handleStartPositionList { get; set; }
    }

    class BtEventConfig
    {
        private Dictionary<string, int> macStartPositionDictionary = new Dictionary<string, int>();
        private Dictionary<string, int> handleStartPositionDictionary = new Dictionary<string, int>();
        private BTEventConfig btEventConfigDecoded = null;



        /// <summary>
        /// Dictionary.Add throws ArgumentException when an event name appears twice in one position
        /// list. A missing position list makes the foreach throw NullReferenceException.
        /// </summary>
        public BtEventConfig(string BTEventConfigJson)
        {
            btEventConfigDecoded = JsonConvert.DeserializeObject<BTEventConfig>(BTEventConfigJson);
            foreach (var entry in btEventConfigDecoded.macStartPositionList)
            {
                macStartPositionDictionary.Add(entry.Event, entry.StartPosition);
            }

            foreach (var entry in btEventConfigDecoded.handleStartPositionList)
            {
                handleStartPositionDictionary.Add(entry.Event, entry.StartPosition);
            }
        }

        /// <summary>
        /// Each of these checks throws NullReferenceException if its list was absent from the JSON,
        /// rather than returning false.
        /// </summary>
        public bool isTelemetryEventContainRSSI(string eventName)
        {
            return btEventConfigDecoded.telemetryEventContainRSSIList.Contains(eventName);
        }
        public bool IsMacOnlyInTelemetryEvent(string eventName)
        {
            return btEventConfigDecoded.macOnlyTelemetryEventList.Contains(eventName);
        }

        public bool IsMacOnlyInHCIEvent(string eventName)
        {
            return btEventConfigDecoded.macOnlyHCIEventList.Contains(eventName);
        }

        public bool IsMacAndHandleInHCIEvent(string eventName)
        {
            return btEventConfigDecoded.macHandleHCIEventList.Contains(eventName);

        }
        /// <summary>
        /// True for events in either the handle-only list or the combined MAC-and-handle list.
        /// </summary>
        public bool IsHandleExistInHCIEvent(string eventName)
        {
            return btEventConfigDecoded.handleOnlyHCIEventList.Contains(eventName) ||
                IsMacAndHandleInHCIEvent(eventName);
        }
        public bool IsHandleOnlyInHCIEvent(string eventName)
        {
            return btEventConfigDecoded.handleOnlyHCIEventList.Contains(eventName);
        }
        /// <summary>
        /// The union of the four MAC and handle lists. The RSSI list is not consulted, so an event
        /// listed only there returns false.
        /// </summary>
        public bool IsEventContainsMacOrHandle(string eventName)
        {
            return IsMacOnlyInTelemetryEvent(eventName) ||
                   IsMacOnlyInHCIEvent(eventName) ||
                   IsMacAndHandleInHCIEvent(eventName) ||
                   IsHandleOnlyInHCIEvent(eventName);
        }
        /// <summary>
        /// Unlike the Is* checks, this and GetStartHandlePosition throw KeyNotFoundException for an
        /// event that is not listed, instead of returning a default.
        /// </summary>
        public int GetStartMacPosition(string eventName)
        {
              return macStartPositionDictionary[eventName];
        }
        public int GetStartHandlePosition(string eventName)
        {
            return handleStartPositionDictionary[eventName];
        }

 
    }
}

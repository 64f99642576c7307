/*
 * Runs one parse pass. It writes each logger's header, builds one handler per [EventType] class in
 * the assembly and writes every handler's title. It then maps each entry to a handler and calls
 * Step in list order. One handler instance serves all entries of its id for the whole run, so
 * stateful handlers see those entries in sequence.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using EventViewer.Core.Imp.EventLog;
using EventViewer.Core.Imp.Attributes;
using EventViewer.Core.Imp.Events;
using EventViewer.Core.Imp.Logger;

namespace EventViewer.Core.Imp.Parser.WiFi.Events
{
    internal class EventParser
    {
        /// <summary>
        /// Entries whose payload is 40 bytes or shorter are dropped before dispatch and are not
        /// counted in the total.
        /// </summary>
        private const int EventHeaderSize = 40;

        public void Parse(List<LogEntry> list, IEnumerable<ILogger> loggers)
        {
            loggers.ToList().ForEach(logger => logger.WriteHeader());

            // ToDictionary throws if two classes declare the same id.
            var eventsImps = Assembly.GetExecutingAssembly().GetTypes()
                .Where(type => type.GetCustomAttributes<EventTypeAttribute>(true).Any())
                .ToDictionary(
                    type => type.GetCustomAttribute<EventTypeAttribute>(true).Id,
                    type => EventsFactory.GetEventInstance(type, loggers));

            eventsImps.Values.ToList().ForEach(item => item.Title());
            
            var tuples = list
                .Where(entry => entry.Data.Length > EventHeaderSize)
                .Select(entry =>
                {
                    // Only the low 16 bits select a handler. For example, 0x40001389 becomes
                    // 0x1389, which is 5001.
                    var originalId = entry.Id & 0xFFFF;
                    var supported = eventsImps.ContainsKey(originalId);
                    var providerMatch = entry.Name.IndexOf("NETw", StringComparison.OrdinalIgnoreCase) >= 0;

                    // An entry falls back to the dummy handler if its id is unsupported or its
                    // provider name lacks "NETw" in any letter case.
                    return (!supported || !providerMatch)
                        ? Tuple.Create(entry, eventsImps[EventDummy.DummyEventId])
                        : Tuple.Create(entry, eventsImps[originalId]);
                })
                .ToList();

            tuples.ForEach(
                tuple => tuple.Item2.Step(tuple.Item1));

            // The total includes entries routed to the dummy handler.
            loggers?.ToList().ForEach(logger => logger.WriteLine("Total Event Count {0}", tuples.Count));
        }
    }
}

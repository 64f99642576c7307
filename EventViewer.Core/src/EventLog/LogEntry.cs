/*
 * Immutable value holding one log record's source name, id, payload bytes and time; readonly fixes
 * the array reference, not the array's contents.
 */
using System;

namespace EventViewer.Core.Imp.EventLog
{
    readonly struct LogEntry
    {
        public LogEntry(string name, Int32 id, byte[] data, DateTime time)
        {
            Name = name;
            Id = id;
            Data = data;
            Time = time;
        }
        
        internal readonly string Name;
        internal readonly Int32 Id;
        internal readonly byte[] Data;
        internal readonly DateTime Time;

    }

}

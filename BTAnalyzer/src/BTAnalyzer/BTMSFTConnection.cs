/*
 * Defines the plain objects that analyzerExecuteDump fills and serializes with Json.NET, so each
 * public property or field name becomes a key of the dump description.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace BTAnalyzer
{
    /// <summary>
    /// One connected device as written into a dump, with its address already as hex text.
    /// </summary>
    public class BTDeviceInfo
    {
        public string Address;
        public string szName;
        public bool isLE;
    }

    /// <summary>
    /// All values are stored as text except the two lists, which serialize as JSON arrays.
    /// </summary>
    class ActionInfo
    {
        public String TrinityFileInfo { get; set; }
        public String AnalyzerName { get; set; }
        public String EventName { get; set; }
        public String EventTime { get; set; }
        public String ElapsedMillisecondsTicks { get; set; }
        public String MachineName { get; set; }
        public String BaseUtcOffset { get; set; }
        public String MinTime { get; set; }
        public String MaxTime { get; set; }
        public String FlowRssi { get; set; }
        public String ProfileName { get; set; }
        public String MacAddress { get; set; }
        public String HandleID { get; set; }
        public List<AnalyzerSequenceElapseTime> sequenceElapseTimeList = new List<AnalyzerSequenceElapseTime>();
        public List<BTDeviceInfo> ConnectedBTDevices = new List<BTDeviceInfo>();
    }
}

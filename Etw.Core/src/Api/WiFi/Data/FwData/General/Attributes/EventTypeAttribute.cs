/*
 * Attribute that tags a payload class with an event id and version, plus a StandAlone flag that is
 * false unless passed.
 */
using System;

namespace Etw.Core.Api.WiFi.Data.FwData.General.Attributes
{
    public class EventTypeAttribute : Attribute
    {
        public EventTypeAttribute(int attrId, int attrVersion, bool standAlone = false)
        {
            Id = attrId;
            Version = attrVersion;
            StandAlone = standAlone;
        }

        public int Id { get; set; }

        public int Version { get; set; }

        public bool StandAlone { get; set; }
    }
}

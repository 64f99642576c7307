/*
 * Attribute that tags a payload class with an event id and version; unlike EventTypeAttribute it
 * has no StandAlone flag.
 */
using System;

namespace Etw.Core.Api.WiFi.Data.FwData.General.Attributes
{
    public class TriggerEventTypeAttribute : Attribute
    {
        public TriggerEventTypeAttribute(int attrId, int attrVersion)
        {
            Id = attrId;
            Version = attrVersion;
        }

        public int Id { get; set; }

        public int Version { get; set; }
    }
}

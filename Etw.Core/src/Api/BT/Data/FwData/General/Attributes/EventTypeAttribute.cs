/*
 * Tags a class with an event id and version, plus a StandAlone flag that defaults to false;
 * DumpDbgInfo, for example, carries id 1, version 4.
 */
using System;

namespace Etw.Core.Api.BT.Data.FwData.General.Attributes
{
    public class EventTypeAttribute : Attribute
    {
        public EventTypeAttribute(int attrId, int attrVersion, bool standAlone = false)
        {
            this.Id = attrId;
            this.Version = attrVersion;
            this.StandAlone = standAlone;
        }

        public int Id { get; set; }

        public int Version { get; set; }

        public bool StandAlone { get; set; }
    }
}

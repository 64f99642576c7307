/*
 * Tags a class with a trigger event id and version, like EventTypeAttribute but without the
 * StandAlone flag.
 */
using System;

namespace Etw.Core.Api.BT.Data.FwData.General.Attributes
{
    public class TriggerEventTypeAttribute : Attribute
    {
        public TriggerEventTypeAttribute(int attrId, int attrVersion)
        {
            this.Id = attrId;
            this.Version = attrVersion;
        }
        public int Id { get; set; }

        public int Version { get; set; }
    }
}

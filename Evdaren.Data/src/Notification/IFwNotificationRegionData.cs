using System.Collections.Generic;
using Evdaren.Data.Region;

namespace Evdaren.Data.Notification
{
    /// <summary>
    /// Yoyo Data interface for a firmware response or notification region dump
    /// </summary>
    public interface IFwNotificationRegionData : IFwRegionData
    {
        uint GroupId { get; }

        uint CmdId { get; }

        IEnumerable<byte> NotificationData { get; }
    }

    public class FwNotificationRegionData : IFwNotificationRegionData
    {
        public int EventReason { get; set; }

        public uint GroupId { get; set; }

        public uint CmdId { get; set; }

        public IEnumerable<byte> NotificationData { get; set; }
    }
}

namespace Prinerel.Data.Notification
{
    /// <summary>
    /// What the services publish on the "ws" channel for the user interface.
    /// </summary>
    public class PrinerelNotificationChannelData
    {
        public PrinerelNotificationData Data { get; set; }
    }

    public class PrinerelNotificationData
    {
        /// <summary>
        /// A NotificationType name, or a service's own type text.
        /// </summary>
        public string NotificationType { get; set; }

        public string NotificationData { get; set; }

        public string NotificationMessage { get; set; }
    }

    public enum NotificationType
    {
        Info,
        Success,
        Error
    }
}

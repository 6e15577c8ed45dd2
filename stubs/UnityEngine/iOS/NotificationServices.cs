// Stand-in for Unity's UnityEngine.iOS local notifications: NotificationServices keeps the scheduled
// and the delivered notifications in lists; cancelling and clearing empties them. Nothing is shown.
using System;
using System.Collections.Generic;

namespace UnityEngine.iOS
{
    /// <summary>
    /// Scheduled notifications stay scheduled: unlike iOS, none moves to localNotifications when
    /// its fireDate passes.
    /// </summary>
    public sealed class LocalNotification
    {
        public static string defaultSoundName => "default";
        public DateTime fireDate { get; set; }
        public string alertTitle { get; set; }
        public string alertBody { get; set; }
        public string soundName { get; set; }
        public int applicationIconBadgeNumber { get; set; }
    }

    public static class NotificationServices
    {
        private static readonly List<LocalNotification> scheduled = new List<LocalNotification>();
        private static readonly List<LocalNotification> delivered = new List<LocalNotification>();

        public static LocalNotification[] scheduledLocalNotifications => scheduled.ToArray();
        public static LocalNotification[] localNotifications => delivered.ToArray();

        public static void ScheduleLocalNotification(LocalNotification notification) => scheduled.Add(notification);
        public static void PresentLocalNotificationNow(LocalNotification notification) => delivered.Add(notification);
        public static void CancelAllLocalNotifications() => scheduled.Clear();
        public static void ClearLocalNotifications() => delivered.Clear();
    }
}

// Stand-in for the phone's notification shade.
using System.Collections.Generic;
using System.Linq;
using Android.App;

namespace StandIn
{
    public static class Shade
    {
        public static Dictionary<string, NotificationChannel> Channels { get; } = new Dictionary<string, NotificationChannel>();
        public static List<KeyValuePair<int, Notification>> Posted { get; } = new List<KeyValuePair<int, Notification>>();

        /// <summary>
        /// Shown only on a channel the app created, and only with its permission to notify.
        /// </summary>
        public static void Post(int id, Notification notification)
        {
            if (!Channels.ContainsKey(notification.ChannelId))
            {
                Handset.Log($"notification dropped: no channel {notification.ChannelId}");
                return;
            }
            if (!Handset.GrantedPermissions.Contains(Android.Manifest.Permission.PostNotifications))
            {
                Handset.Log("notification dropped: not allowed to notify");
                return;
            }
            Posted.RemoveAll(p => p.Key == id);
            Posted.Add(new KeyValuePair<int, Notification>(id, notification));
            Handset.Log($"notification: {notification.Title} - {notification.Text}");
        }

        /// <summary>
        /// The user taps the notification at this place in the shade (from 1).
        /// </summary>
        public static void Open(int place)
        {
            var posted = Posted[place - 1];
            if (posted.Value.AutoCancel)
                Posted.Remove(posted);
            posted.Value.ContentIntent?.Send();
        }

        public static IEnumerable<string> Describe() =>
            Posted.Select((p, i) => $"{i + 1}. {p.Value.Title} - {p.Value.Text}");
    }
}

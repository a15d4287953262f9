/*
 * Handles messaging-service events by passing each new registration token to the app's
 * notification service and turning data messages into local notifications. A message needs title,
 * body and subscriptionid. Tapping the notification opens SplashActivity with the message
 * serialized as JSON in an extra. Errors while building the notification are logged along with the
 * message data.
 */
using System;
using System.Collections.Generic;
using Access.Mobile.Platform.Interfaces;
using Access.Mobile.Platform.Abstractions.Interfaces;
using Android.App;
using Android.Content;
using Android.Media;
using AndroidX.Core.App;
using Access.Mobile.Platform.Models;
using Firebase.Messaging;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json;

namespace Access.Mobile.Platform.Droid.Implementations
{
    [Service(Exported = false)]
    [IntentFilter(new[] { "com.google.firebase.MESSAGING_EVENT" })]
    [IntentFilter(new[] { "com.google.firebase.INSTANCE_ID_EVENT" })]
    public class FirebaseService : FirebaseMessagingService
    {
        public override void OnMessageReceived(RemoteMessage p0)
        {
            base.OnMessageReceived(p0);

            SendLocalNotification(p0.Data);
        }

        public override void OnNewToken(String p0)
        {
            base.OnNewToken(p0);
            // Resolved from the app's static service provider on every call.
            App.ServiceProvider.GetService<INotificationService>().SetNotificationToken(p0);
        }

        private void SendLocalNotification(IDictionary<string, string> data)
        {
            try
            {
                // Messages lacking any of the three keys are dropped silently.
                if (!data.ContainsKey("title") || !data.ContainsKey("body") || !data.ContainsKey("subscriptionid"))
                    return;

                // Ticks count 100 ns, so dividing by 1000 changes the value every 100
                // microseconds, and the modulo keeps it inside int range. Messages arriving
                // further apart than that get distinct notification and request ids.
                int notificationId = (int)(DateTime.Now.Ticks / 1000 % int.MaxValue);

                var notification = new Platform.Models.Notification()
                {
                    Title = data["title"],
                    Message = data["body"],
                    SubscriptionId = data["subscriptionid"],
                    CustomData = data.ContainsKey("customdata") ? data["customdata"] : default

                };
                var intent = new Intent(this, typeof(SplashActivity));
                intent.AddFlags(ActivityFlags.ClearTop);
                intent.SetAction("noticiation.received");
                intent.PutExtra("notification", JsonConvert.SerializeObject(notification));
                // Because the id is also the request code, each pending intent stays separate
                // instead of replacing an earlier one. OneShot lets it fire once, and Immutable
                // stops other apps from altering it.
                var pendingIntent = PendingIntent.GetActivity(this, notificationId, intent, PendingIntentFlags.OneShot | PendingIntentFlags.Immutable);

                // Posts to the GeneralNotificationChannel channel; auto-cancel removes the
                // notification once tapped, and its timestamp is hidden.
                var notificationBuilder = new NotificationCompat.Builder(this, "GeneralNotificationChannel")
                    .SetSmallIcon(Resource.Drawable.notification_icon)
                    .SetContentTitle(data["title"])
                    .SetContentText(data["body"])
                    .SetAutoCancel(true)
                    .SetShowWhen(false)
                    .SetContentIntent(pendingIntent)
                    .SetSound(RingtoneManager.GetDefaultUri(RingtoneType.Notification))
                    .SetPriority(4);

                var notificationManager = NotificationManager.FromContext(this);
                notificationManager.Notify(notificationId, notificationBuilder.Build());
            }
            catch (Exception ex)
            {
                App.ServiceProvider.GetService<IAppCenterService>().TrackError(ex, data);                
            }
        }
    }
}

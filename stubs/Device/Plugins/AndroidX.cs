// Stand-in for the Xamarin.AndroidX bindings the app uses: notification builder, file provider
// and custom tabs.
using Android.App;
using Android.Content;
using StandIn;

namespace AndroidX.Core.App
{
    public static class NotificationCompat
    {
        public class Builder : Java.Lang.Object
        {
            readonly Notification _notification = new Notification();

            public Builder(Context context, string channelId) { _notification.ChannelId = channelId; }

            public Builder SetSmallIcon(int icon) { _notification.SmallIcon = icon; return this; }
            public Builder SetContentTitle(string title) { _notification.Title = title; return this; }
            public Builder SetContentText(string text) { _notification.Text = text; return this; }
            public Builder SetAutoCancel(bool autoCancel) { _notification.AutoCancel = autoCancel; return this; }
            /// <summary>
            /// SetShowWhen, SetSound and SetPriority ignore their argument in this stub, unlike
            /// AndroidX, which stores each value on the notification it builds.
            /// </summary>
            public Builder SetShowWhen(bool showWhen) => this;
            public Builder SetContentIntent(PendingIntent intent) { _notification.ContentIntent = intent; return this; }
            public Builder SetSound(Android.Net.Uri sound) => this;
            public Builder SetPriority(int priority) => this;
            public Notification Build() => _notification;
        }
    }
}

namespace AndroidX.Core.Content
{
    public static class FileProvider
    {
        /// <summary>
        /// A content URI for a file under one of the provider's declared paths.
        /// </summary>
        public static Android.Net.Uri GetUriForFile(Context context, string authority, Java.IO.File file) =>
            Android.Net.Uri.Parse(ContentFiles.ProviderUri(authority, file.AbsolutePath));
    }
}

namespace AndroidX.Browser.CustomTabs
{
    public class CustomTabsIntent : Java.Lang.Object
    {
        public const string ExtraSession = "android.support.customtabs.extra.SESSION";

        CustomTabsIntent()
        {
            Intent = new Intent(Intent.ActionView).PutExtra(ExtraSession, true);
        }

        public Intent Intent { get; }

        public class Builder : Java.Lang.Object
        {
            public CustomTabsIntent Build() => new CustomTabsIntent();
        }
    }
}

// Stand-in for Mono.Android's Android.App: activities, services, the application and notifications.
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Content.PM;
using Android.Content.Res;
using Android.OS;
using Android.Views;
using StandIn;

namespace Android.App
{
    public enum Result
    {
        Canceled = 0,
        Ok = -1
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class ActivityAttribute : Attribute
    {
        public string Label { get; set; }
        public string Icon { get; set; }
        public string RoundIcon { get; set; }
        public string Theme { get; set; }
        public bool MainLauncher { get; set; }
        public bool NoHistory { get; set; }
        public bool Exported { get; set; }
        public bool ClearTaskOnLaunch { get; set; }
        public LaunchMode LaunchMode { get; set; }
        public ScreenOrientation ScreenOrientation { get; set; } = ScreenOrientation.Unspecified;
        public ConfigChanges ConfigurationChanges { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class ServiceAttribute : Attribute
    {
        public bool Exported { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class IntentFilterAttribute : Attribute
    {
        public IntentFilterAttribute(string[] actions) { Actions = actions; }

        public string[] Actions { get; }
        public string[] Categories { get; set; }
        public string DataScheme { get; set; }
        public string DataHost { get; set; }
        public string[] DataHosts { get; set; }
        public string DataMimeType { get; set; }
        public bool AutoVerify { get; set; }
    }

    public class Application : ContextWrapper
    {
        public static Application Instance { get; } = new Application();
        public static Context Context => Instance;
    }

    public class Service : ContextWrapper
    {
    }

    public class Activity : ContextWrapper
    {
        ScreenOrientation _requestedOrientation = ScreenOrientation.Unspecified;
        Window _window;

        public Intent Intent { get; set; }
        public Application Application => Application.Instance;
        public bool IsFinishing { get; internal set; }
        public Window Window => _window ??= new Window(this);

        public ScreenOrientation RequestedOrientation
        {
            get => _requestedOrientation;
            set
            {
                _requestedOrientation = value;
                Activities.UpdateDisplay();
            }
        }

        #region What the device keeps for each activity

        internal ActivityAttribute Attribute { get; set; }
        internal Activity Caller { get; set; }
        internal int RequestCode { get; set; } = -1;
        internal Result ResultCode { get; set; } = Result.Canceled;
        internal Intent ResultData { get; set; }
        internal LifecycleState State { get; set; }
        internal bool NeedsRecreate { get; set; }

        #endregion

        protected virtual void OnCreate(Bundle savedInstanceState) { }
        protected virtual void OnStart() { }
        protected virtual void OnRestart() { }
        protected virtual void OnResume() { }
        protected virtual void OnPause() { }
        protected virtual void OnStop() { }
        protected virtual void OnDestroy() { }
        protected virtual void OnNewIntent(Intent intent) { }
        protected virtual void OnActivityResult(int requestCode, Result resultCode, Intent data) { }
        public virtual void OnConfigurationChanged(Configuration newConfig) { }
        public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, Permission[] grantResults) { }
        public virtual void OnBackPressed() => Finish();

        public View FindViewById(int id) => Window.FindViewById(id);
        public override void StartActivity(Intent intent) => Activities.Start(intent, this, -1);
        public void StartActivityForResult(Intent intent, int requestCode) => Activities.Start(intent, this, requestCode);
        public void Finish() => Activities.Finish(this);

        public void SetResult(Result resultCode, Intent data = null)
        {
            ResultCode = resultCode;
            ResultData = data;
        }

        /// <summary>
        /// The user is asked; a permission the user denies stays denied.
        /// </summary>
        public void RequestPermissions(string[] permissions, int requestCode)
        {
            var results = Array.ConvertAll(permissions, p => Handset.AskPermission(p) ? Permission.Granted : Permission.Denied);
            Looper.Post(() => OnRequestPermissionsResult(requestCode, permissions, results));
        }

        internal void PerformCreate(Bundle state) { State = LifecycleState.Created; OnCreate(state); }
        internal void PerformStart() { State = LifecycleState.Started; OnStart(); }
        internal void PerformRestart() { OnRestart(); }
        internal void PerformResume() { State = LifecycleState.Resumed; OnResume(); Activities.RaiseResumed(this); }
        internal void PerformPause() { State = LifecycleState.Paused; OnPause(); }
        internal void PerformStop() { State = LifecycleState.Stopped; OnStop(); }
        internal void PerformDestroy() { State = LifecycleState.Destroyed; OnDestroy(); }
        internal void PerformNewIntent(Intent intent) { Intent = intent; OnNewIntent(intent); }
        internal void PerformActivityResult(int requestCode, Result resultCode, Intent data) => OnActivityResult(requestCode, resultCode, data);
    }

    public enum NotificationImportance
    {
        Default = 3
    }

    public class NotificationChannel : Java.Lang.Object
    {
        /// <summary>
        /// This stub drops the importance, whereas Android keeps it on the channel and uses it to
        /// decide how strongly the channel's notifications interrupt.
        /// </summary>
        public NotificationChannel(string id, string name, NotificationImportance importance)
        {
            Id = id;
            Name = name;
        }

        public string Id { get; }
        public string Name { get; }
        public string Description { get; set; }
    }

    /// <summary>
    /// A built notification: what the shade shows and the intent a tap sends.
    /// </summary>
    public class Notification : Java.Lang.Object
    {
        public string ChannelId { get; set; }
        public int SmallIcon { get; set; }
        public string Title { get; set; }
        public string Text { get; set; }
        public bool AutoCancel { get; set; }
        public PendingIntent ContentIntent { get; set; }
    }

    public class NotificationManager : Java.Lang.Object
    {
        static readonly NotificationManager _instance = new NotificationManager();

        public static NotificationManager FromContext(Context context) => _instance;

        public void CreateNotificationChannel(NotificationChannel channel) => Shade.Channels[channel.Id] = channel;

        public void Notify(int id, Notification notification) => Shade.Post(id, notification);
    }

    [Flags]
    public enum PendingIntentFlags
    {
        OneShot = 0x40000000,
        Immutable = 0x04000000
    }

    public class PendingIntent : Java.Lang.Object
    {
        PendingIntent(Intent intent, PendingIntentFlags flags)
        {
            Intent = intent;
            Flags = flags;
        }

        public Intent Intent { get; }
        public PendingIntentFlags Flags { get; }
        bool _used;

        /// <summary>
        /// This stub ignores the context and request code and always makes a new object, whereas
        /// Android returns the existing pending intent when one with an equal intent and the same
        /// request code already exists.
        /// </summary>
        public static PendingIntent GetActivity(Context context, int requestCode, Intent intent, PendingIntentFlags flags) =>
            new PendingIntent(intent, flags);

        /// <summary>
        /// Starts the activity as the system does for a tapped notification; a one-shot intent
        /// works once.
        /// </summary>
        public void Send()
        {
            // Sending a one-shot intent a second time throws InvalidOperationException in this
            // stub, whereas Android throws PendingIntent.CanceledException.
            if (_used && Flags.HasFlag(PendingIntentFlags.OneShot))
                throw new InvalidOperationException("the pending intent was already sent");
            _used = true;
            Activities.Start(Intent.AddFlags(ActivityFlags.NewTask), null, -1);
        }
    }
}

// Stand-in for the phone's activity manager: starts activities from intents, runs their
// lifecycle, delivers results, and moves the app between foreground and background.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;

namespace StandIn
{
    public enum LifecycleState
    {
        Created,
        Started,
        Resumed,
        Paused,
        Stopped,
        Destroyed
    }

    public static class Activities
    {
        /// <summary>
        /// The app's task, bottom first; activities of other apps the app starts stay in it.
        /// </summary>
        public static List<Activity> Stack { get; } = new List<Activity>();
        public static bool InBackground { get; private set; } = true;
        public static Activity Top => Stack.LastOrDefault();

        public static event Action<Activity> Resumed;
        internal static void RaiseResumed(Activity activity) => Resumed?.Invoke(activity);

        /// <summary>
        /// Resolves the intent now, as Android does, and starts the activity on the main thread.
        /// </summary>
        public static void Start(Intent intent, Activity caller, int requestCode)
        {
            if (intent.Action == Intent.ActionMain && intent.Categories?.Contains(Intent.CategoryHome) == true)
            {
                Looper.Post(GoHome);
                return;
            }
            var type = Resolve(intent) ?? throw new ActivityNotFoundException($"No activity found to handle {intent}");
            Looper.Post(() => Launch(type, intent, caller, requestCode));
        }

        public static void Finish(Activity activity)
        {
            activity.IsFinishing = true;
            Looper.Post(() => Remove(activity, true, true));
        }

        /// <summary>
        /// The launcher icon: brings the app back, or starts it when it is not running.
        /// </summary>
        public static void Open()
        {
            if (Stack.Count == 0)
            {
                Start(new Intent(Intent.ActionMain).AddCategory(Intent.CategoryLauncher), null, -1);
                return;
            }
            if (!InBackground)
                return;
            InBackground = false;
            Bring(Top);
            UpdateDisplay();
        }

        public static void GoHome()
        {
            if (InBackground)
                return;
            InBackground = true;
            var top = Top;
            if (top != null)
            {
                if (top.State == LifecycleState.Resumed) top.PerformPause();
                if (top.State == LifecycleState.Paused) top.PerformStop();
            }
        }

        public static void Back() => Top?.OnBackPressed();

        /// <summary>
        /// The app's process ends: every activity is destroyed without results.
        /// </summary>
        public static void Kill()
        {
            // Each activity here is paused, stopped and destroyed, top first, unlike Android,
            // where a killed process gets no lifecycle callbacks.
            foreach (var activity in Stack.AsEnumerable().Reverse().ToList())
            {
                if (activity.State == LifecycleState.Resumed) activity.PerformPause();
                if (activity.State == LifecycleState.Paused) activity.PerformStop();
                activity.PerformDestroy();
            }
            Stack.Clear();
            InBackground = true;
        }

        static Type Resolve(Intent intent)
        {
            if (intent.ComponentType != null)
                return intent.ComponentType;
            var candidates = AppPackage.ActivityTypes.Concat(SystemActivity.Types);
            if (intent.Action == Intent.ActionMain && intent.Categories?.Contains(Intent.CategoryLauncher) == true)
                return AppPackage.ActivityTypes.FirstOrDefault(t => t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true);
            // An implicit intent matches a filter here without the filter listing the default
            // category, and the first match wins; Android requires the default category for
            // implicit starts and lets the user choose when several activities match.
            return candidates.FirstOrDefault(t => t.GetCustomAttributes<IntentFilterAttribute>().Any(f => Matches(f, intent)));
        }

        /// <summary>
        /// Action, categories, and the data's scheme and host (or the MIME type) must all fit.
        /// </summary>
        static bool Matches(IntentFilterAttribute filter, Intent intent)
        {
            if (!filter.Actions.Contains(intent.Action))
                return false;
            if (intent.Categories != null && intent.Categories.Any(c => filter.Categories?.Contains(c) != true))
                return false;
            // When the filter names a MIME type, the data's scheme is not checked here, whereas
            // Android also requires a filter with only a type to get content or file data, or
            // none.
            if (filter.DataMimeType != null)
                return intent.Type != null && MimeMatches(filter.DataMimeType, intent.Type);
            if (filter.DataScheme == null)
                return intent.Data == null;
            if (intent.Data?.Scheme != filter.DataScheme)
                return false;
            var hosts = filter.DataHosts ?? (filter.DataHost == null ? null : new[] { filter.DataHost });
            return hosts == null || hosts.Contains(intent.Data.Host);
        }

        static bool MimeMatches(string pattern, string type) =>
            pattern == "*/*" || type == "*/*" || pattern == type ||
            (pattern.EndsWith("/*") && type.StartsWith(pattern.Substring(0, pattern.Length - 1))) ||
            (type.EndsWith("/*") && pattern.StartsWith(type.Substring(0, type.Length - 1)));

        static void Launch(Type type, Intent intent, Activity caller, int requestCode)
        {
            var attribute = type.GetCustomAttribute<ActivityAttribute>() ?? new ActivityAttribute();
            var existing = Stack.LastOrDefault(a => a.GetType() == type && !a.IsFinishing);
            var wasInBackground = InBackground;
            InBackground = false;
            if (existing != null && (attribute.LaunchMode == LaunchMode.SingleTask ||
                                     (attribute.LaunchMode == LaunchMode.SingleTop && existing == Top)))
            {
                foreach (var above in Stack.Skip(Stack.IndexOf(existing) + 1).Reverse().ToList())
                    Remove(above, true, false);
                existing.PerformNewIntent(intent);
                Bring(existing);
                UpdateDisplay();
                return;
            }
            var previous = Top;
            if (previous?.State == LifecycleState.Resumed)
                previous.PerformPause();
            var activity = (Activity)Activator.CreateInstance(type);
            activity.Intent = intent;
            activity.Attribute = attribute;
            activity.Caller = caller;
            activity.RequestCode = requestCode;
            if (attribute.ScreenOrientation != ScreenOrientation.Unspecified)
                activity.RequestedOrientation = attribute.ScreenOrientation;
            Stack.Add(activity);
            activity.PerformCreate(null);
            if (!activity.IsFinishing)
            {
                activity.PerformStart();
                activity.PerformResume();
            }
            if (previous != null && previous != activity && !previous.IsFinishing && !wasInBackground)
            {
                if (previous.Attribute?.NoHistory == true)
                    Finish(previous);
                else if (previous.State == LifecycleState.Paused)
                    previous.PerformStop();
            }
            UpdateDisplay();
        }

        static void Remove(Activity activity, bool deliverResult, bool resumeNext)
        {
            if (!Stack.Contains(activity))
                return;
            var wasTop = activity == Top;
            if (activity.State == LifecycleState.Resumed)
                activity.PerformPause();
            Stack.Remove(activity);
            if (deliverResult && activity.RequestCode >= 0 && activity.Caller != null && Stack.Contains(activity.Caller))
                activity.Caller.PerformActivityResult(activity.RequestCode, activity.ResultCode, activity.ResultData);
            if (wasTop && !InBackground && resumeNext)
            {
                if (Top == null) InBackground = true;
                else if (!Top.IsFinishing) Bring(Top);
            }
            if (activity.State == LifecycleState.Paused)
                activity.PerformStop();
            activity.PerformDestroy();
            UpdateDisplay();
        }

        /// <summary>
        /// Makes the activity the resumed one, recreating it first when its configuration changed
        /// while it was stopped.
        /// </summary>
        static void Bring(Activity activity)
        {
            if (activity.NeedsRecreate)
            {
                Recreate(activity);
                return;
            }
            if (activity.State == LifecycleState.Stopped)
            {
                activity.PerformRestart();
                activity.PerformStart();
            }
            if (activity.State != LifecycleState.Resumed)
                activity.PerformResume();
        }

        static void Recreate(Activity activity)
        {
            var index = Stack.IndexOf(activity);
            if (activity.State == LifecycleState.Resumed) activity.PerformPause();
            if (activity.State == LifecycleState.Paused) activity.PerformStop();
            activity.PerformDestroy();
            var fresh = (Activity)Activator.CreateInstance(activity.GetType());
            fresh.Intent = activity.Intent;
            fresh.Attribute = activity.Attribute;
            fresh.Caller = activity.Caller;
            fresh.RequestCode = activity.RequestCode;
            Stack[index] = fresh;
            // The new instance gets an empty bundle, so nothing the old one saved in its instance
            // state reaches it, unlike Android, which passes the saved state on.
            fresh.PerformCreate(new Bundle());
            fresh.PerformStart();
            if (fresh == Top && !InBackground)
                fresh.PerformResume();
            else
                fresh.PerformStop();
        }

        /// <summary>
        /// A configuration change reaches activities that handle it; the others are recreated,
        /// now when they show, else when they next come back.
        /// </summary>
        public static void ConfigurationChanged(ConfigChanges change)
        {
            foreach (var activity in Stack.ToList())
            {
                if (activity.State == LifecycleState.Destroyed)
                    continue;
                if ((activity.Attribute?.ConfigurationChanges & change) == change)
                {
                    activity.OnConfigurationChanged(activity.Resources.Configuration);
                    activity.Window.ScheduleLayout();
                }
                else if (activity.State == LifecycleState.Resumed)
                    Recreate(activity);
                else
                    activity.NeedsRecreate = true;
            }
        }

        /// <summary>
        /// The screen follows the phone's rotation within what the top activity asks for.
        /// </summary>
        public static void UpdateDisplay()
        {
            var requested = Stack.LastOrDefault(a => !a.IsFinishing)?.RequestedOrientation ?? ScreenOrientation.Unspecified;
            var physical = Handset.PhysicalRotation;
            int rotation;
            switch (requested)
            {
                case ScreenOrientation.Portrait:
                    rotation = 0;
                    break;
                case ScreenOrientation.SensorLandscape:
                // Fixed landscape turns with the phone to 270 here just as sensorLandscape does,
                // while Android keeps it at one landscape rotation; orientations not listed, such
                // as sensorPortrait or reverseLandscape, simply follow the phone's rotation here.
                case ScreenOrientation.Landscape:
                    rotation = physical == 270 ? 270 : 90;
                    break;
                default:
                    rotation = physical;
                    break;
            }
            if (rotation == Handset.DisplayRotation)
                return;
            var orientationChanged = (rotation % 180) != (Handset.DisplayRotation % 180);
            Handset.DisplayRotation = rotation;
            if (orientationChanged)
                ConfigurationChanged(ConfigChanges.Orientation | ConfigChanges.ScreenSize);
        }
    }
}

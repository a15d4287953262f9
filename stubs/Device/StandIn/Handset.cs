// Stand-in for the phone itself: its screen, network, sensors, stores and what waits for its user.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace StandIn
{
    /// <summary>
    /// The state of the device, changed by the app through the SDK stand-ins and by the user
    /// through the phone's commands.
    /// </summary>
    public static class Handset
    {
        static int _requestsInFlight;
        static readonly List<string> _log = new List<string>();

        static Handset()
        {
            DiagnosticListener.AllListeners.Subscribe(new Observer<DiagnosticListener>(listener =>
            {
                if (listener.Name == "HttpHandlerDiagnosticListener")
                    listener.Subscribe(new Observer<KeyValuePair<string, object>>(e =>
                    {
                        if (e.Key == "System.Net.Http.Request") Interlocked.Increment(ref _requestsInFlight);
                        if (e.Key == "System.Net.Http.Response") Interlocked.Decrement(ref _requestsInFlight);
                    }), (name, a, b) => true);
            }));
        }

        #region Screen

        public const int ScreenWidthPx = 1080;
        public const int ScreenHeightPx = 2400;
        public const double Density = 2.75;
        public const int StatusBarPx = 66;

        /// <summary>
        /// How far the user has turned the phone: 0, 90, 180 or 270 degrees.
        /// </summary>
        public static int PhysicalRotation { get; set; }
        /// <summary>
        /// The rotation the screen shows, after the top activity's requested orientation.
        /// </summary>
        public static int DisplayRotation { get; set; }
        public static bool IsLandscape => DisplayRotation == 90 || DisplayRotation == 270;
        public static int WidthPx => IsLandscape ? ScreenHeightPx : ScreenWidthPx;
        public static int HeightPx => IsLandscape ? ScreenWidthPx : ScreenHeightPx;
        public static int KeyboardPx { get; set; }
        public static bool DarkTheme { get; set; }

        #endregion

        #region Network, stores and sensors

        public static bool Online { get; set; }
        public static int RequestsInFlight => Volatile.Read(ref _requestsInFlight);
        public static Dictionary<string, Dictionary<string, object>> Preferences { get; private set; }
        public static Dictionary<string, string> SecureStorage { get; private set; }
        public static HashSet<string> GrantedPermissions { get; private set; }
        public static HashSet<string> DeniedPermissions { get; private set; }
        public static bool BiometryAvailable { get; set; }
        public static string DataDirectory { get; private set; }
        public static int SdkInt => 34;

        #endregion

        #region The user

        /// <summary>
        /// What the screen is waiting for the user to answer, or null.
        /// </summary>
        public static string WaitingFor
        {
            get
            {
                if (Fingerprint != null) return "fingerprint: " + FingerprintPrompt;
                if (Alerts.Count > 0) return "alert";
                var top = Activities.Top;
                return top is SystemActivity system ? system.WaitingFor : null;
            }
        }

        public static List<UserAlert> Alerts { get; } = new List<UserAlert>();
        public static TaskCompletionSource<string> Fingerprint { get; set; }
        public static string FingerprintPrompt { get; set; }

        #endregion

        /// <summary>
        /// The user allows what is asked, unless the user has chosen to deny it.
        /// </summary>
        public static bool AskPermission(string permission)
        {
            if (DeniedPermissions.Contains(permission))
                return false;
            GrantedPermissions.Add(permission);
            return true;
        }

        public static void Log(string line)
        {
            lock (_log) _log.Add(line);
        }

        /// <summary>
        /// Device events since the last call: notifications, vibration, crash reports and such.
        /// </summary>
        public static List<string> TakeLog()
        {
            lock (_log)
            {
                var lines = _log.ToList();
                _log.Clear();
                return lines;
            }
        }

        #region What the user does to the phone

        public static void SetOnline(bool online)
        {
            if (Online == online)
                return;
            Online = online;
            Looper.Post(Xamarin.Essentials.Connectivity.Raise);
        }

        public static void SetKeyboard(bool shown)
        {
            KeyboardPx = shown ? 900 : 0;
            Activities.Top?.Window.ScheduleLayout();
        }

        public static void Turn()
        {
            PhysicalRotation = (PhysicalRotation + 90) % 360;
            Activities.UpdateDisplay();
        }

        public static void SetDarkTheme(bool dark)
        {
            if (DarkTheme == dark)
                return;
            DarkTheme = dark;
            Activities.ConfigurationChanged(Android.Content.PM.ConfigChanges.UiMode);
        }

        /// <summary>
        /// The app's process ends: its activities, dialogs and the state the SDKs kept in it go.
        /// </summary>
        public static void KillApp()
        {
            Activities.Kill();
            Alerts.Clear();
            Fingerprint = null;
            Xamarin.Essentials.Connectivity.Forget();
            typeof(Xamarin.Forms.MessagingCenter).GetMethod("ClearSubscribers", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static)?.Invoke(null, null);
            Xamarin.Forms.Application.ClearCurrent();
        }

        #endregion

        /// <summary>
        /// A new phone: nothing installed yet has stored anything.
        /// </summary>
        public static void Reset()
        {
            Preferences = new Dictionary<string, Dictionary<string, object>>();
            SecureStorage = new Dictionary<string, string>();
            GrantedPermissions = new HashSet<string>();
            DeniedPermissions = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            Online = true;
            BiometryAvailable = false;
            DarkTheme = false;
            PhysicalRotation = 0;
            DisplayRotation = 0;
            KeyboardPx = 0;
            Alerts.Clear();
            Fingerprint = null;
            Shade.Channels.Clear();
            Shade.Posted.Clear();
            DataDirectory = Path.Combine(Path.GetTempPath(), "standin-phone-" + Guid.NewGuid().ToString("N"));
            // The app's home, as Android gives each app its own data folder, with the folders that
            // its local application data and documents paths need.
            Directory.CreateDirectory(Path.Combine(DataDirectory, "files"));
            Directory.CreateDirectory(Path.Combine(DataDirectory, "Documents"));
            Environment.SetEnvironmentVariable("HOME", DataDirectory);
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path.Combine(DataDirectory, "files"));
        }

        class Observer<T> : IObserver<T>
        {
            readonly Action<T> _next;
            public Observer(Action<T> next) { _next = next; }
            public void OnNext(T value) => _next(value);
            public void OnError(Exception error) { }
            public void OnCompleted() { }
        }
    }

    /// <summary>
    /// An alert or action sheet shown to the user; answered with one of its buttons.
    /// </summary>
    public class UserAlert
    {
        public string Title { get; set; }
        public string Message { get; set; }
        public List<string> Buttons { get; set; }
        public Action<string> Answer { get; set; }
    }
}

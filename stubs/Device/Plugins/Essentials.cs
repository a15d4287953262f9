// Stand-in for Xamarin.Essentials as the app calls it, answered by the stand-in device. (The
// package's netstandard build throws for every device call.)
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.OS;
using StandIn;

namespace Xamarin.Essentials
{
    public class FeatureNotSupportedException : NotSupportedException
    {
        public FeatureNotSupportedException(string message) : base(message) { }
    }

    public class PermissionException : UnauthorizedAccessException
    {
        public PermissionException(string message) : base(message) { }
    }

    public static class Platform
    {
        /// <summary>
        /// Init and OnRequestPermissionsResult do nothing in this stub, unlike Xamarin.Essentials,
        /// which keeps the activity and completes pending permission requests from the results.
        /// </summary>
        public static void Init(Activity activity, Bundle bundle) { }
        public static void OnRequestPermissionsResult(int requestCode, string[] permissions, Android.Content.PM.Permission[] grantResults) { }
    }

    public static class AppInfo
    {
        public static string VersionString => AppPackage.VersionName;
        public static string BuildString => AppPackage.VersionCode;
    }

    public readonly struct DevicePlatform : IEquatable<DevicePlatform>
    {
        readonly string _name;
        DevicePlatform(string name) { _name = name; }

        public static DevicePlatform Android { get; } = new DevicePlatform("Android");
        public static DevicePlatform iOS { get; } = new DevicePlatform("iOS");

        public bool Equals(DevicePlatform other) => _name == other._name;
        public override bool Equals(object obj) => obj is DevicePlatform other && Equals(other);
        public override int GetHashCode() => _name?.GetHashCode() ?? 0;
        public override string ToString() => _name;
        public static bool operator ==(DevicePlatform left, DevicePlatform right) => left.Equals(right);
        public static bool operator !=(DevicePlatform left, DevicePlatform right) => !left.Equals(right);
    }

    public readonly struct DeviceIdiom : IEquatable<DeviceIdiom>
    {
        readonly string _name;
        DeviceIdiom(string name) { _name = name; }

        public static DeviceIdiom Phone { get; } = new DeviceIdiom("Phone");
        public static DeviceIdiom Tablet { get; } = new DeviceIdiom("Tablet");

        public bool Equals(DeviceIdiom other) => _name == other._name;
        public override bool Equals(object obj) => obj is DeviceIdiom other && Equals(other);
        public override int GetHashCode() => _name?.GetHashCode() ?? 0;
        public override string ToString() => _name;
        public static bool operator ==(DeviceIdiom left, DeviceIdiom right) => left.Equals(right);
        public static bool operator !=(DeviceIdiom left, DeviceIdiom right) => !left.Equals(right);
    }

    public static class DeviceInfo
    {
        /// <summary>
        /// These are fixed values in this stub, unlike Xamarin.Essentials, which reads them from
        /// the phone's build information.
        /// </summary>
        public static string Manufacturer => "StandIn";
        public static string Model => "Phone 1";
        public static string Name => "Stand-in phone";
        public static DevicePlatform Platform => DevicePlatform.Android;
        public static DeviceIdiom Idiom => DeviceIdiom.Phone;
        public static string VersionString => "14";
        public static Version Version => new Version(14, 0);
    }

    public enum DisplayOrientation
    {
        Unknown = 0,
        Portrait = 1,
        Landscape = 2
    }

    public enum DisplayRotation
    {
        Unknown = 0,
        Rotation0 = 1,
        Rotation90 = 2,
        Rotation180 = 3,
        Rotation270 = 4
    }

    public readonly struct DisplayInfo
    {
        public DisplayInfo(double width, double height, double density, DisplayOrientation orientation, DisplayRotation rotation)
        {
            Width = width;
            Height = height;
            Density = density;
            Orientation = orientation;
            Rotation = rotation;
        }

        public double Width { get; }
        public double Height { get; }
        public double Density { get; }
        public DisplayOrientation Orientation { get; }
        public DisplayRotation Rotation { get; }
    }

    public static class DeviceDisplay
    {
        public static DisplayInfo MainDisplayInfo => new DisplayInfo(Handset.WidthPx, Handset.HeightPx, Handset.Density,
            Handset.IsLandscape ? DisplayOrientation.Landscape : DisplayOrientation.Portrait,
            (DisplayRotation)(Handset.DisplayRotation / 90 + 1));
    }

    public enum NetworkAccess
    {
        Unknown,
        None,
        Local,
        ConstrainedInternet,
        Internet
    }

    public class ConnectivityChangedEventArgs : EventArgs
    {
        public ConnectivityChangedEventArgs(NetworkAccess access) { NetworkAccess = access; }

        public NetworkAccess NetworkAccess { get; }
    }

    public static class Connectivity
    {
        /// <summary>
        /// Only Internet or None comes back in this stub, while Xamarin.Essentials can also report
        /// Local, ConstrainedInternet or Unknown.
        /// </summary>
        public static NetworkAccess NetworkAccess => Handset.Online ? NetworkAccess.Internet : NetworkAccess.None;

        public static event EventHandler<ConnectivityChangedEventArgs> ConnectivityChanged;

        /// <summary>
        /// The device's connectivity broadcast, delivered on the main thread.
        /// </summary>
        internal static void Raise() => ConnectivityChanged?.Invoke(null, new ConnectivityChangedEventArgs(NetworkAccess));

        internal static void Forget() => ConnectivityChanged = null;
    }

    /// <summary>
    /// Values live in the device's store for the app, one store per shared name.
    /// </summary>
    public static class Preferences
    {
        static Dictionary<string, object> Store(string sharedName)
        {
            var name = sharedName ?? "";
            if (!Handset.Preferences.TryGetValue(name, out var store))
                Handset.Preferences[name] = store = new Dictionary<string, object>();
            return store;
        }

        static T Read<T>(string key, T defaultValue, string sharedName) =>
            Store(sharedName).TryGetValue(key, out var value) && value is T typed ? typed : defaultValue;

        static void Write(string key, object value, string sharedName)
        {
            // As on the phone, storing null removes the key.
            if (value == null) Store(sharedName).Remove(key);
            else Store(sharedName)[key] = value;
        }

        public static bool ContainsKey(string key) => Store(null).ContainsKey(key);
        public static void Remove(string key) => Store(null).Remove(key);
        public static void Remove(string key, string sharedName) => Store(sharedName).Remove(key);
        public static void Clear() => Store(null).Clear();
        public static void Clear(string sharedName) => Store(sharedName).Clear();

        public static string Get(string key, string defaultValue) => Read(key, defaultValue, null);
        public static bool Get(string key, bool defaultValue) => Read(key, defaultValue, null);
        public static int Get(string key, int defaultValue) => Read(key, defaultValue, null);
        public static double Get(string key, double defaultValue) => Read(key, defaultValue, null);
        public static float Get(string key, float defaultValue) => Read(key, defaultValue, null);
        public static long Get(string key, long defaultValue) => Read(key, defaultValue, null);
        public static DateTime Get(string key, DateTime defaultValue) => Read(key, defaultValue, null);

        public static void Set(string key, string value) => Write(key, value, null);
        public static void Set(string key, bool value) => Write(key, value, null);
        public static void Set(string key, int value) => Write(key, value, null);
        public static void Set(string key, double value) => Write(key, value, null);
        public static void Set(string key, float value) => Write(key, value, null);
        public static void Set(string key, long value) => Write(key, value, null);
        public static void Set(string key, DateTime value) => Write(key, value, null);
        public static void Set(string key, string value, string sharedName) => Write(key, value, sharedName);
        public static void Set(string key, bool value, string sharedName) => Write(key, value, sharedName);
        public static void Set(string key, int value, string sharedName) => Write(key, value, sharedName);
        public static void Set(string key, double value, string sharedName) => Write(key, value, sharedName);
        public static void Set(string key, float value, string sharedName) => Write(key, value, sharedName);
        public static void Set(string key, long value, string sharedName) => Write(key, value, sharedName);
        public static void Set(string key, DateTime value, string sharedName) => Write(key, value, sharedName);
    }

    /// <summary>
    /// Values sit unencrypted in the device's dictionary in this stub, unlike Xamarin.Essentials,
    /// which encrypts them with a key from the Android keystore.
    /// </summary>
    public static class SecureStorage
    {
        public static Task<string> GetAsync(string key) =>
            Task.FromResult(Handset.SecureStorage.TryGetValue(key, out var value) ? value : null);

        public static Task SetAsync(string key, string value)
        {
            if (value == null)
                throw new ArgumentNullException(nameof(value));
            Handset.SecureStorage[key] = value;
            return Task.CompletedTask;
        }

        public static bool Remove(string key) => Handset.SecureStorage.Remove(key);
        public static void RemoveAll() => Handset.SecureStorage.Clear();
    }

    public enum PermissionStatus
    {
        Unknown,
        Denied,
        Granted
    }

    public static class Permissions
    {
        public abstract class BasePermission
        {
            internal abstract string Name { get; }
        }

        public class StorageRead : BasePermission { internal override string Name => "storageread"; }
        public class StorageWrite : BasePermission { internal override string Name => "storagewrite"; }
        public class Photos : BasePermission { internal override string Name => "photos"; }
        public class Camera : BasePermission { internal override string Name => "camera"; }
        public class Microphone : BasePermission { internal override string Name => "microphone"; }

        public static Task<PermissionStatus> CheckStatusAsync<T>() where T : BasePermission, new()
        {
            var name = new T().Name;
            return Task.FromResult(Handset.GrantedPermissions.Contains(name) ? PermissionStatus.Granted
                : Handset.DeniedPermissions.Contains(name) ? PermissionStatus.Denied : PermissionStatus.Unknown);
        }

        public static Task<PermissionStatus> RequestAsync<T>() where T : BasePermission, new() =>
            Task.FromResult(Handset.AskPermission(new T().Name) ? PermissionStatus.Granted : PermissionStatus.Denied);
    }

    public class FileBase
    {
        public FileBase(string fullPath) : this(fullPath, ContentFiles.MimeTypeOf(fullPath)) { }

        public FileBase(string fullPath, string contentType)
        {
            FullPath = fullPath;
            FileName = Path.GetFileName(fullPath);
            ContentType = contentType;
        }

        public string FullPath { get; }
        public string FileName { get; }
        public string ContentType { get; }

        public Task<Stream> OpenReadAsync() => Task.FromResult<Stream>(File.OpenRead(FullPath));
    }

    public class FileResult : FileBase
    {
        public FileResult(string fullPath) : base(fullPath) { }
    }

    public class ReadOnlyFile : FileBase
    {
        public ReadOnlyFile(string fullPath, string contentType) : base(fullPath, contentType) { }
    }

    public class FilePickerFileType
    {
        public FilePickerFileType(IDictionary<DevicePlatform, IEnumerable<string>> fileTypes) { FileTypes = fileTypes; }

        internal IDictionary<DevicePlatform, IEnumerable<string>> FileTypes { get; }
    }

    public class PickOptions
    {
        public string PickerTitle { get; set; }
        public FilePickerFileType FileTypes { get; set; }
    }

    public static class FilePicker
    {
        /// <summary>
        /// Opens the device's picker over the app; null when the user backs out of it.
        /// </summary>
        public static async Task<IEnumerable<FileResult>> PickMultipleAsync(PickOptions options = null)
        {
            var types = options?.FileTypes?.FileTypes;
            var offered = types != null && types.TryGetValue(DevicePlatform.Android, out var list) ? list : null;
            var paths = await PickerActivity.PickAsync(options?.PickerTitle, offered);
            return paths?.Select(p => new FileResult(p)).ToList();
        }
    }

    public class OpenFileRequest
    {
        public OpenFileRequest(string title, ReadOnlyFile file)
        {
            Title = title;
            File = file;
        }

        public string Title { get; }
        public ReadOnlyFile File { get; }
    }

    public static class Launcher
    {
        /// <summary>
        /// Shares a copy of the file with the app that views its type.
        /// </summary>
        public static Task OpenAsync(OpenFileRequest request)
        {
            var copy = ContentFiles.ShareCopy(request.File.FullPath);
            var intent = new Intent(Intent.ActionView, Android.Net.Uri.Parse(copy))
                .SetType(request.File.ContentType)
                .AddFlags(ActivityFlags.NewTask | ActivityFlags.GrantReadUriPermission);
            Application.Context.StartActivity(intent);
            return Task.CompletedTask;
        }
    }

    public enum BrowserLaunchMode
    {
        SystemPreferred,
        External
    }

    public static class Browser
    {
        public static Task<bool> OpenAsync(string uri, BrowserLaunchMode launchMode)
        {
            var intent = new Intent(Intent.ActionView, Android.Net.Uri.Parse(uri)).AddFlags(ActivityFlags.NewTask);
            if (launchMode == BrowserLaunchMode.SystemPreferred)
                intent.PutExtra(AndroidX.Browser.CustomTabs.CustomTabsIntent.ExtraSession, true);
            Application.Context.StartActivity(intent);
            return Task.FromResult(true);
        }
    }

    public enum HapticFeedbackType
    {
        Click,
        LongPress
    }

    public static class HapticFeedback
    {
        /// <summary>
        /// Both HapticFeedback and Vibration only write a line to the device log in this stub,
        /// unlike Xamarin.Essentials, which drives the phone's vibrator.
        /// </summary>
        public static void Perform(HapticFeedbackType type = HapticFeedbackType.Click) => Handset.Log("haptic feedback: " + type);
    }

    public static class Vibration
    {
        public static void Vibrate(double duration) => Handset.Log($"vibrate {duration} ms");
    }

    public static class MainThread
    {
        public static Task<T> InvokeOnMainThreadAsync<T>(Func<T> func)
        {
            if (Looper.IsMainThread)
                return Task.FromResult(func());
            var result = new TaskCompletionSource<T>();
            Looper.Post(() =>
            {
                try { result.SetResult(func()); }
                catch (Exception e) { result.SetException(e); }
            });
            return result.Task;
        }
    }
}

// Stand-in for Mono.Android's Android.Content: contexts, intents, content resolution and packages.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Pipes;
using System.Linq;
using System.Threading.Tasks;
using Android.App;
using Android.Content.PM;
using Android.Content.Res;
using Android.Database;
using Android.OS;
using StandIn;

namespace Android.Content
{
    public abstract class Context : Java.Lang.Object
    {
        public const string NotificationService = "notification";

        public virtual string PackageName => AppPackage.Name;
        public PackageManager PackageManager { get; } = new PackageManager();
        public ContentResolver ContentResolver { get; } = new ContentResolver();
        public Resources Resources { get; } = new Resources();
        public AssetManager Assets { get; } = new AssetManager();

        public virtual void StartActivity(Intent intent) => Activities.Start(intent, null, -1);
        public void StartActivity(Type type) => StartActivity(new Intent(this, type));

        public Java.IO.File GetExternalFilesDir(string type)
        {
            var path = Path.Combine(Handset.DataDirectory, "external", type ?? "");
            Directory.CreateDirectory(path);
            return new Java.IO.File(path);
        }

        /// <summary>
        /// Any name other than the notification service gives null in this stub, whereas Android
        /// returns the matching system service for each name it knows.
        /// </summary>
        public Java.Lang.Object GetSystemService(string name) =>
            name == NotificationService ? NotificationManager.FromContext(this) : null;

        public Permission CheckSelfPermission(string permission) =>
            Handset.GrantedPermissions.Contains(permission) ? Permission.Granted : Permission.Denied;
    }

    public class ContextWrapper : Context
    {
    }

    [Flags]
    public enum ActivityFlags
    {
        NewTask = 0x10000000,
        ClearTop = 0x04000000,
        GrantReadUriPermission = 0x1,
        GrantWriteUriPermission = 0x2
    }

    public class ActivityNotFoundException : Exception
    {
        public ActivityNotFoundException(string message) : base(message) { }
    }

    public class Intent : Java.Lang.Object
    {
        public const string ActionMain = "android.intent.action.MAIN";
        public const string ActionView = "android.intent.action.VIEW";
        public const string ActionGetContent = "android.intent.action.GET_CONTENT";
        public const string CategoryHome = "android.intent.category.HOME";
        public const string CategoryDefault = "android.intent.category.DEFAULT";
        public const string CategoryBrowsable = "android.intent.category.BROWSABLE";
        public const string CategoryLauncher = "android.intent.category.LAUNCHER";
        public const string ExtraAllowMultiple = "android.intent.extra.ALLOW_MULTIPLE";

        public Intent() { }
        public Intent(string action) { Action = action; }
        public Intent(string action, Android.Net.Uri data) { Action = action; Data = data; }
        public Intent(Context context, Type type) { ComponentType = type; }

        /// <summary>
        /// The activity or service class this intent names, when it is explicit.
        /// </summary>
        public Type ComponentType { get; set; }
        public string Action { get; private set; }
        public Android.Net.Uri Data { get; private set; }
        public string DataString => Data?.ToString();
        public string Type { get; private set; }
        public ActivityFlags Flags { get; private set; }
        public ICollection<string> Categories { get; private set; }
        public Bundle Extras { get; private set; }
        public ClipData ClipData { get; set; }

        public Intent SetAction(string action) { Action = action; return this; }
        public Intent SetData(Android.Net.Uri data) { Data = data; return this; }
        public Intent SetType(string type) { Type = type; return this; }
        public Intent SetFlags(ActivityFlags flags) { Flags = flags; return this; }
        public Intent AddFlags(ActivityFlags flags) { Flags |= flags; return this; }

        public Intent AddCategory(string category)
        {
            (Categories ??= new List<string>()).Add(category);
            return this;
        }

        public Intent PutExtra(string name, string value) => Put(name, value);
        public Intent PutExtra(string name, bool value) => Put(name, value);
        public Intent PutExtra(string name, Java.Lang.Object value) => Put(name, value);

        public Intent PutExtras(Bundle extras)
        {
            foreach (var pair in extras.Values)
                Put(pair.Key, pair.Value);
            return this;
        }

        public bool HasExtra(string name) => Extras?.Values.ContainsKey(name) == true;
        public string GetStringExtra(string name) => Extras?.Get(name) as string;
        public object GetExtra(string name) => Extras?.Get(name);

        Intent Put(string name, object value)
        {
            (Extras ??= new Bundle()).Values[name] = value;
            return this;
        }

        public override string ToString() =>
            $"Intent {{ {Action ?? ComponentType?.Name} {DataString} }}";
    }

    public class ClipData : Java.Lang.Object
    {
        readonly List<Item> _items;

        public ClipData(IEnumerable<Android.Net.Uri> uris)
        {
            _items = uris.Select(u => new Item { Uri = u }).ToList();
        }

        public int ItemCount => _items.Count;
        public Item GetItemAt(int index) => _items[index];

        public class Item
        {
            public Android.Net.Uri Uri { get; set; }
        }
    }

    /// <summary>
    /// Opens content:// URIs: files the picker or camera hands over, and FileProvider files.
    /// </summary>
    public class ContentResolver
    {
        public Stream OpenInputStream(Android.Net.Uri uri)
        {
            // The provider writes the file into a pipe, as one that streams its content does, so
            // the stream reads forward only and cannot seek.
            var bytes = File.ReadAllBytes(ContentFiles.PathOf(uri));
            var writer = new AnonymousPipeServerStream(PipeDirection.Out);
            var reader = new AnonymousPipeClientStream(PipeDirection.In, writer.ClientSafePipeHandle);
            Task.Run(() => { using (writer) writer.Write(bytes, 0, bytes.Length); });
            return reader;
        }

        public string GetType(Android.Net.Uri uri) => ContentFiles.MimeTypeOf(ContentFiles.PathOf(uri));

        /// <summary>
        /// This stub ignores the projection, selection and arguments and always gives one row
        /// holding the file name as display name, whereas Android passes them to the content
        /// provider.
        /// </summary>
        public ICursor Query(Android.Net.Uri uri, string[] projection, string selection, string[] selectionArgs) =>
            new Cursor(Path.GetFileName(ContentFiles.PathOf(uri)));
    }

    public class Cursor : Java.Lang.Object, ICursor
    {
        readonly string _displayName;
        bool _onRow;

        public Cursor(string displayName) { _displayName = displayName; }

        public int GetColumnIndex(string name) => name == Android.Provider.IOpenableColumns.DisplayName ? 0 : -1;
        /// <summary>
        /// This stub always returns true, whereas Android returns false for an empty cursor.
        /// </summary>
        public bool MoveToFirst() => _onRow = true;
        public string GetString(int column) =>
            _onRow && column == 0 ? _displayName : throw new InvalidOperationException("no such column");
        public void Close() { }
    }
}

namespace Android.Content.PM
{
    public enum LaunchMode
    {
        Multiple,
        SingleTop,
        SingleTask
    }

    public enum ScreenOrientation
    {
        Unspecified = -1,
        Landscape = 0,
        Portrait = 1,
        SensorLandscape = 6,
        FullUser = 13
    }

    [Flags]
    public enum ConfigChanges
    {
        Orientation = 0x80,
        UiMode = 0x200,
        ScreenSize = 0x400
    }

    public enum Permission
    {
        Denied = -1,
        Granted = 0
    }

    public class PackageManager
    {
        /// <summary>
        /// Only the two camera feature names give true in this stub, whereas Android reports each
        /// feature the device actually has.
        /// </summary>
        public bool HasSystemFeature(string feature) =>
            feature == "android.hardware.camera" || feature == "android.hardware.camera.front";
    }
}

namespace Android.Content.Res
{
    [Flags]
    public enum UiMode
    {
        NightUndefined = 0x00,
        NightNo = 0x10,
        NightYes = 0x20,
        NightMask = 0x30
    }

    public enum Access
    {
        Streaming = 3
    }

    public class Configuration
    {
        public UiMode UiMode => Handset.DarkTheme ? UiMode.NightYes : UiMode.NightNo;
    }

    public class Resources
    {
        public Configuration Configuration { get; } = new Configuration();
    }

    /// <summary>
    /// The app's bundled assets: its Assets folder, packed into the app as resources.
    /// </summary>
    public class AssetManager
    {
        /// <summary>
        /// This stub ignores the access mode, whereas Android uses it as a hint for how the asset
        /// will be read.
        /// </summary>
        public Stream Open(string path, Access access)
        {
            var stream = AppPackage.Assembly.GetManifestResourceStream("Assets/" + path);
            return stream ?? throw new Java.IO.FileNotFoundException(path);
        }
    }
}

namespace Android.Database
{
    public interface ICursor
    {
        int GetColumnIndex(string name);
        bool MoveToFirst();
        string GetString(int column);
        void Close();
    }
}

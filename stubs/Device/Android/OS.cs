// Stand-in for Mono.Android's Android.OS, Android.Net, Android.Runtime and Android.Provider.
using System;
using System.Collections.Generic;
using StandIn;

namespace Android.OS
{
    public class Bundle : Java.Lang.Object
    {
        public Dictionary<string, object> Values { get; } = new Dictionary<string, object>();
        public object Get(string key) => Values.TryGetValue(key, out var value) ? value : null;
    }

    public enum BuildVersionCodes
    {
        Froyo = 8,
        O = 26,
        Tiramisu = 33
    }

    public static class Build
    {
        public static class VERSION
        {
            public static BuildVersionCodes SdkInt => (BuildVersionCodes)Handset.SdkInt;
        }
    }

    public static class Environment
    {
        public const string DirectoryPictures = "Pictures";
    }
}

namespace Android.Net
{
    /// <summary>
    /// Keeps the text it was made from, so ToString gives back exactly that text.
    /// </summary>
    public class Uri : Java.Lang.Object
    {
        readonly string _text;
        readonly System.Uri _uri;

        Uri(string text)
        {
            _text = text;
            System.Uri.TryCreate(text, UriKind.Absolute, out _uri);
        }

        public static Uri Parse(string text) => new Uri(text);

        public string Scheme => _uri?.Scheme;
        public string Host => _uri?.Host;
        public string Path => _uri == null ? null : System.Uri.UnescapeDataString(_uri.AbsolutePath);
        public override string ToString() => _text;
    }
}

namespace Android.Runtime
{
    [AttributeUsage(AttributeTargets.Parameter | AttributeTargets.ReturnValue)]
    public class GeneratedEnumAttribute : Attribute
    {
    }

    public static class ResourceIdManager
    {
        /// <summary>
        /// The ids in the app's Resource class are final as written; nothing to update.
        /// </summary>
        public static void UpdateIdValues()
        {
        }
    }
}

namespace Android
{
    public static class Resource
    {
        public static class Id
        {
            public const int Content = 16908290;
        }
    }

    public static class Manifest
    {
        public static class Permission
        {
            public const string PostNotifications = "android.permission.POST_NOTIFICATIONS";
        }
    }
}

namespace Android.Provider
{
    public static class Settings
    {
        public const string ActionApplicationDetailsSettings = "android.settings.APPLICATION_DETAILS_SETTINGS";
    }

    public static class MediaStore
    {
        public const string ActionImageCapture = "android.media.action.IMAGE_CAPTURE";
        public const string ExtraOutput = "output";
    }

    public static class IOpenableColumns
    {
        public const string DisplayName = "_display_name";
    }
}

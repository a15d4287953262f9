// Stand-in for the package manager's view of the installed app: its manifest, activities and
// file provider paths.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Android.App;

namespace StandIn
{
    public static class AppPackage
    {
        static readonly XNamespace AndroidNs = "http://schemas.android.com/apk/res/android";

        public static Assembly Assembly { get; private set; }
        public static string Name { get; private set; }
        public static string Label { get; private set; }
        public static string VersionName { get; private set; }
        public static string VersionCode { get; private set; }
        public static List<Type> ActivityTypes { get; private set; } = new List<Type>();
        public static List<Type> ServiceTypes { get; private set; } = new List<Type>();

        /// <summary>
        /// Authority and, for each declared path name, the folder it stands for.
        /// </summary>
        public static Dictionary<string, Dictionary<string, string>> Providers { get; } = new Dictionary<string, Dictionary<string, string>>();

        /// <summary>
        /// Installs the app whose assembly holds the activities, manifest and resources.
        /// </summary>
        public static void Install(Assembly assembly)
        {
            Assembly = assembly;
            var types = assembly.GetTypes();
            ActivityTypes = types.Where(t => t.IsSubclassOf(typeof(Activity)) && t.GetCustomAttribute<ActivityAttribute>() != null).ToList();
            ServiceTypes = types.Where(t => t.IsSubclassOf(typeof(Service)) && t.GetCustomAttribute<ServiceAttribute>() != null).ToList();

            var manifest = XDocument.Load(Resource("AndroidManifest.xml")).Root;
            Name = (string)manifest.Attribute("package");
            VersionName = (string)manifest.Attribute(AndroidNs + "versionName");
            VersionCode = (string)manifest.Attribute(AndroidNs + "versionCode");
            var application = manifest.Element("application");
            Label = (string)application?.Attribute(AndroidNs + "label");
            Providers.Clear();
            foreach (var provider in application?.Elements("provider") ?? Enumerable.Empty<XElement>())
            {
                var paths = new Dictionary<string, string>();
                // The first meta-data element is taken whatever its name, whereas FileProvider
                // reads only the one named android.support.FILE_PROVIDER_PATHS.
                var resource = (string)provider.Element("meta-data")?.Attribute(AndroidNs + "resource");
                if (resource != null && resource.StartsWith("@xml/"))
                {
                    var xml = XDocument.Load(Resource($"Resources/xml/{resource.Substring(5)}.xml")).Root;
                    foreach (var path in xml.Elements())
                        paths[(string)path.Attribute("name")] = Root(path.Name.LocalName, (string)path.Attribute("path"));
                }
                // The authorities attribute is used whole as one key, while Android splits it at
                // semicolons into several authorities.
                Providers[(string)provider.Attribute(AndroidNs + "authorities")] = paths;
            }
        }

        public static Stream Resource(string name) =>
            Assembly.GetManifestResourceStream(name) ?? throw new FileNotFoundException("the app has no resource " + name);

        static string Root(string kind, string path)
        {
            // Path kinds other than external-files-path and cache-path, such as external-path or
            // external-cache-path, resolve under the files folder here, while FileProvider gives
            // each kind its own root.
            var root = kind switch
            {
                "external-files-path" => Path.Combine(Handset.DataDirectory, "external"),
                "cache-path" => Path.Combine(Handset.DataDirectory, "cache"),
                _ => Path.Combine(Handset.DataDirectory, "files")
            };
            return Path.GetFullPath(Path.Combine(root, path ?? ""));
        }
    }

    /// <summary>
    /// content:// URIs and the files behind them.
    /// </summary>
    public static class ContentFiles
    {
        static readonly Dictionary<string, string> _published = new Dictionary<string, string>();

        static readonly Dictionary<string, string> _mimeTypes = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            [".html"] = "text/html",
            [".htm"] = "text/html",
            [".css"] = "text/css",
            [".json"] = "application/json",
            [".svg"] = "image/svg+xml",
            [".jpg"] = "image/jpeg",
            [".jpeg"] = "image/jpeg",
            [".png"] = "image/png",
            [".gif"] = "image/gif",
            [".pdf"] = "application/pdf",
            [".txt"] = "text/plain",
            [".doc"] = "application/msword",
            [".docx"] = "application/vnd.openxmlformats-officedocument.wordprocessingml.document",
            [".xlsx"] = "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet",
            [".pptx"] = "application/vnd.openxmlformats-officedocument.presentationml.presentation",
            [".csv"] = "text/csv"
        };

        public static string MimeTypeOf(string path) => KnownMimeTypeOf(path) ?? "application/octet-stream";

        /// <summary>
        /// The type for the name's extension; null for one it does not know, such as .js.
        /// </summary>
        public static string KnownMimeTypeOf(string path) =>
            _mimeTypes.TryGetValue(Path.GetExtension(path ?? ""), out var type) ? type : null;

        /// <summary>
        /// A URI that another app hands over for one of its own files.
        /// </summary>
        public static string Publish(string path)
        {
            var uri = $"content://media/external/file/{_published.Count + 1}";
            _published[uri] = path;
            return uri;
        }

        /// <summary>
        /// A copy of the file, shared under a content URI as a file is shared with another app.
        /// </summary>
        public static string ShareCopy(string path)
        {
            var folder = Path.Combine(Handset.DataDirectory, "cache", "share", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            var copy = Path.Combine(folder, Path.GetFileName(path));
            File.Copy(path, copy);
            return Publish(copy);
        }

        public static string ProviderUri(string authority, string file)
        {
            if (!AppPackage.Providers.TryGetValue(authority, out var paths))
                throw new ArgumentException("Couldn't find meta-data for provider with authority " + authority);
            var full = Path.GetFullPath(file);
            // The first root in dictionary order that contains the file is used, whereas
            // FileProvider picks the most specific, longest matching root.
            foreach (var path in paths)
                if (full.StartsWith(path.Value + Path.DirectorySeparatorChar))
                    return $"content://{authority}/{path.Key}/{Uri.EscapeDataString(full.Substring(path.Value.Length + 1)).Replace("%2F", "/")}";
            throw new ArgumentException("Failed to find configured root that contains " + full);
        }

        public static string PathOf(Android.Net.Uri uri)
        {
            var text = uri.ToString();
            if (_published.TryGetValue(text, out var published))
                return published;
            if (uri.Scheme == "file")
                return uri.Path;
            if (uri.Scheme == "content" && AppPackage.Providers.TryGetValue(uri.Host, out var paths))
            {
                var parts = uri.Path.TrimStart('/').Split('/', 2);
                if (parts.Length == 2 && paths.TryGetValue(parts[0], out var root))
                    return Path.Combine(root, parts[1]);
            }
            throw new FileNotFoundException("no content behind " + text);
        }
    }
}

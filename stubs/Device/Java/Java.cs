// Stand-in for Mono.Android's Java.* bindings that the app uses.
using System;
using System.IO;

namespace Java.Lang
{
    public class Object : IDisposable
    {
        public void Dispose() { }
    }
}

namespace Java.IO
{
    public class IOException : System.IO.IOException
    {
        public IOException(string message) : base(message) { }
    }

    public class FileNotFoundException : IOException
    {
        public FileNotFoundException(string message) : base(message) { }
    }

    public class File : Java.Lang.Object
    {
        public File(string path) { AbsolutePath = path; }

        public string AbsolutePath { get; }

        /// <summary>
        /// Creates an empty file named prefix, a unique part and suffix in the directory.
        /// </summary>
        public static File CreateTempFile(string prefix, string suffix, File directory)
        {
            Directory.CreateDirectory(directory.AbsolutePath);
            var path = Path.Combine(directory.AbsolutePath, prefix + Guid.NewGuid().ToString("N").Substring(0, 8) + suffix);
            System.IO.File.WriteAllBytes(path, Array.Empty<byte>());
            return new File(path);
        }
    }
}

namespace Java.Net
{
    public static class URLConnection
    {
        /// <summary>
        /// The type for the name's extension; null for an extension it does not know, such as .js.
        /// </summary>
        public static string GuessContentTypeFromName(string name) => StandIn.ContentFiles.KnownMimeTypeOf(name);

        /// <summary>
        /// Looks at the first bytes and puts the stream back where it was.
        /// </summary>
        public static string GuessContentTypeFromStream(Stream stream)
        {
            if (!stream.CanSeek)
                return null;
            var start = stream.Position;
            var head = new byte[16];
            var read = stream.Read(head, 0, head.Length);
            stream.Position = start;
            if (read >= 4 && head[0] == 0x89 && head[1] == 'P' && head[2] == 'N' && head[3] == 'G')
                return "image/png";
            if (read >= 3 && head[0] == 0xFF && head[1] == 0xD8 && head[2] == 0xFF)
                return "image/jpeg";
            var text = System.Text.Encoding.ASCII.GetString(head, 0, read).TrimStart().ToLowerInvariant();
            return text.StartsWith("<!doctype html") || text.StartsWith("<html") ? "text/html" : null;
        }
    }

    public static class URLEncoder
    {
        public static string Encode(string text, string encoding) => Uri.EscapeDataString(text);
    }
}

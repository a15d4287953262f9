namespace Access.Mobile.Platform.Models.Js
{
    /// <summary>
    /// A file handed to the web app, its content as base64.
    /// </summary>
    public class SharedFile
    {
        public string Data { get; set; }
        public string FileName { get; set; }
        public string MimeType { get; set; }
    }
}

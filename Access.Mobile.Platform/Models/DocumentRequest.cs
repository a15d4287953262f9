using System.Text.Json.Serialization;

namespace Access.Mobile.Platform.Models
{
    /// <summary>
    /// A document sent by the web app: its content as base64, its name and its MIME type.
    /// </summary>
    public class DocumentRequest
    {
        [JsonPropertyName("data")]
        public string Data { get; set; }
        [JsonPropertyName("fileName")]
        public string FileName { get; set; }
        [JsonPropertyName("mimeType")]
        public string MimeType { get; set; }
    }
}

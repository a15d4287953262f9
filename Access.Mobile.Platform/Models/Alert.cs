/*
 * Holds four strings read from camel-case JSON: an alert's title, message, accept text and cancel
 * text.
 */
using System.Text.Json.Serialization;

namespace Access.Mobile.Platform.Models
{
    public class Alert
    {
        [JsonPropertyName("title")]
        public string Title { get; set; }
        [JsonPropertyName("message")]
        public string Message { get; set; }
        [JsonPropertyName("accept")]
        public string Accept { get; set; }
        [JsonPropertyName("cancel")]
        public string Cancel { get; set; }
    }
}

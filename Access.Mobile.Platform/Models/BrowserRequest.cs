/*
 * Holds a URL and an open option, read from the "url" and "option" keys.
 */
using System.Text.Json.Serialization;

namespace Access.Mobile.Platform.Models
{
    public class BrowserRequest
    {
        [JsonPropertyName("url")]
        public string Url { get; set; }
        [JsonPropertyName("option")]
        public BrowserOpenOption Option { get; set; }
    }
}

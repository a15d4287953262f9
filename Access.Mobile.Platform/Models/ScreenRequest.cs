/*
 * Holds an optional orientation read from the "orientation" key, which stays null when the web app
 * leaves it out.
 */
using System.Text.Json.Serialization;

namespace Access.Mobile.Platform.Models
{
    public class ScreenRequest
    {
        [JsonPropertyName("orientation")]
        public SetDisplayOrientation? Orientation { get; set; }
    }
}

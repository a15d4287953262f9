/*
 * Holds the single flag read from the "enabled" key.
 */
using System.Text.Json.Serialization;

namespace Access.Mobile.Platform.Models
{
    public class BiometricAuthentication
    {
        [JsonPropertyName("enabled")]
        public bool Enabled { get; set; }
    }
}

/*
 * Light or dark: JSON gives "light" or "dark", and App picks its resources by this value.
 */
using System.Text.Json.Serialization;

namespace Access.Mobile.Platform.Abstractions.Enums
{
    [JsonConverter(typeof(JsonCamelCaseStringEnumConverter))]
    public enum Theme
    {
        Light,
        Dark
    }
}

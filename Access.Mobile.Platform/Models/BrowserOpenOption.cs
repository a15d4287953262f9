/*
 * How a browser link opens, as an overlay or externally, matching the two open methods.
 */
using Access.Mobile.Platform.Abstractions.Enums;
using System.Text.Json.Serialization;

namespace Access.Mobile.Platform.Models
{
    [JsonConverter(typeof(JsonCamelCaseStringEnumConverter))]
    public enum BrowserOpenOption
    {
        Overlay,
        External
    }
}

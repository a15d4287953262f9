/*
 * Requested display orientation, serialised as camel-case strings; Any leaves the orientation
 * unrestricted.
 */
using Access.Mobile.Platform.Abstractions.Enums;
using System.Text.Json.Serialization;

namespace Access.Mobile.Platform.Models
{
    [JsonConverter(typeof(JsonCamelCaseStringEnumConverter))]
    public enum SetDisplayOrientation
    {
        Any,
        Portrait,
        Landscape
    }
}

/*
 * Device platform, written to JSON as camel-case names such as "android" and "unknown".
 */
using System.Text.Json.Serialization;

namespace Access.Mobile.Platform.Abstractions.Enums
{
    [JsonConverter(typeof(JsonCamelCaseStringEnumConverter))]
    public enum DevicePlatform
    {
        Unknown,
        iOS,
        Android
    }
}

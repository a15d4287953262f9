/*
 * File categories, serialised as strings through JsonCamelCaseStringEnumConverter; All stands
 * beside the specific kinds.
 */
using System.Text.Json.Serialization;
using Access.Mobile.Platform.Abstractions.Enums;

namespace Access.Mobile.Platform.Enums
{
    [JsonConverter(typeof(JsonCamelCaseStringEnumConverter))]
    public enum FileType
    {
        Document,
        Spreadsheet,
        Presentation,
        PDF,
        Images,
        All
    }
}

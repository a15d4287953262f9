using System.Text.Json.Serialization;

namespace Access.Mobile.Platform.Abstractions.Enums
{
    /// <summary>
    /// Unknown, Portrait and Landscape keep the numbers of Xamarin.Essentials' DisplayOrientation,
    /// which is cast to this enum.
    /// </summary>
    [JsonConverter(typeof(JsonCamelCaseStringEnumConverter))]
    public enum DisplayOrientation
    {
        Unknown = 0,
        Portrait = 1,
        Landscape = 2,
        All = 3
    }
}

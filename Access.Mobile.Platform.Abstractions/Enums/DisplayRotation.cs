using System.Text.Json.Serialization;

namespace Access.Mobile.Platform.Abstractions.Enums
{
    /// <summary>
    /// Keeps the numbers of Xamarin.Essentials' DisplayRotation, which is cast to this enum.
    /// </summary>
    [JsonConverter(typeof(JsonCamelCaseStringEnumConverter))]
    public enum DisplayRotation
    {
        Unknown = 0,
        Rotation0 = 1,
        Rotation90 = 2,
        Rotation180 = 3,
        Rotation270 = 4
    }
}

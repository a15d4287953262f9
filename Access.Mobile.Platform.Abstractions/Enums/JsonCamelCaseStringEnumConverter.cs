using System.Text.Json;
using System.Text.Json.Serialization;

namespace Access.Mobile.Platform.Abstractions.Enums
{
    /// <summary>
    /// Writes enum members as camel-case names ("portrait", "pdf") and reads them back.
    /// </summary>
    public class JsonCamelCaseStringEnumConverter : JsonStringEnumConverter
    {
        public JsonCamelCaseStringEnumConverter() : base(JsonNamingPolicy.CamelCase)
        {
        }
    }
}

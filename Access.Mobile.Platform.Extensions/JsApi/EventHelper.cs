/*
 * Deserializes incoming JSON requests and builds JavaScript call strings that settle promises on
 * window.MobileApi. Every promise id is emitted as a JSON string literal, and payloads are
 * formatted by type: bools become true or false, ints stay bare, strings are inserted as JSON when
 * they parse, and objects are serialized.
 */
using System.Text.Encodings.Web;
using System.Text.Json;
using Access.Mobile.Platform.Abstractions.Models;

namespace Access.Mobile.Platform.Extensions.JsApi
{
    public static class EventHelper
    {
        public static T Deserialize<T>(this string request)
            where T : class
        {
            // Null, empty or whitespace input returns null without calling the serializer, so
            // callers must handle a null result.
            if (!string.IsNullOrWhiteSpace(request))
            {
                return JsonSerializer.Deserialize<T>(request);
            }

            return null;
        }

        public static string ResolvePromise(this string promiseId, bool responseData)
        {
            // ToString gives "True" or "False", and lowering it produces JavaScript boolean
            // literals.
            return $"window.MobileApi.resolvePromise({ToStringLiteral(promiseId)}, {responseData.ToString().ToLower()})";
        }

        public static string ResolvePromise(this string promiseId, int responseData)
        {
            return $"window.MobileApi.resolvePromise({ToStringLiteral(promiseId)}, {responseData})";
        }

        public static string ResolvePromise(this string promiseId, string responseData)
        {
            return $"window.MobileApi.resolvePromise({ToStringLiteral(promiseId)}, {ToJsonLiteral(responseData)})";
        }
        
        public static string ResolvePromise(this string promiseId, object responseData)
        {
            return $"window.MobileApi.resolvePromise({ToStringLiteral(promiseId)}, {JsonSerializer.Serialize(responseData)})";
        }

        private static string ToStringLiteral(string value)
        {
            // A null id becomes the literal "", and the serializer escapes any quotes and
            // backslashes in the id.
            return JsonSerializer.Serialize(value ?? string.Empty);
        }

        private static string ToJsonLiteral(string value)
        {
            if (string.IsNullOrWhiteSpace(value))
            {
                return value;
            }

            try
            {
                // Valid JSON text such as {"a":1} is re-emitted as that value; text like abc
                // throws, falls to the catch, and becomes the string "abc".
                using (var document = JsonDocument.Parse(value))
                {
                    return JsonSerializer.Serialize(document.RootElement);
                }
            }
            catch (JsonException)
            {
                return JsonSerializer.Serialize(value);
            }
        }

        public static string RejectPromise(this string promiseId, string errorType, string errorMessage)
        {
            var error = new JsApiErrorResponse
            {
                Type = errorType,
                Message = errorMessage
            };

            return $"window.MobileApi.rejectPromise({ToStringLiteral(promiseId)}, " +
                $"{JsonSerializer.Serialize(error, new JsonSerializerOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping })})";
        }
    }
}

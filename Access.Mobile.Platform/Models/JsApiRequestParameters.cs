/*
 * Deserializes one request from the web app: an action type, a promise id, a title and optional
 * sections, each under an explicit camel-case key. Sections missing from the JSON stay null, so
 * each action must check that the section it reads is present.
 */
using System.Text.Json.Serialization;

namespace Access.Mobile.Platform.Models
{
    /// <summary>
    /// A request from the web app, sent with camel-case names; each action reads its own part.
    /// </summary>
    public class JsApiRequestParameters
    {
        [JsonPropertyName("actionType")]
        public string ActionType { get; set; }
        [JsonPropertyName("promiseId")]
        public string PromiseId { get; set; }
        [JsonPropertyName("title")]
        public string Title { get; set; }
        [JsonPropertyName("alert")]
        public Alert Alert { get; set; }
        [JsonPropertyName("browserRequest")]
        public BrowserRequest BrowserRequest { get; set; }
        [JsonPropertyName("documentRequest")]
        public DocumentRequest DocumentRequest { get; set; }
        [JsonPropertyName("screenRequest")]
        public ScreenRequest ScreenRequest { get; set; }
        /// <summary>
        /// The JSON key biometricAuthArgs differs from the property name, so renaming either side
        /// breaks the match.
        /// </summary>
        [JsonPropertyName("biometricAuthArgs")]
        public BiometricAuthentication BiometricAuthentication { get; set; }
    }
}

namespace Access.Mobile.Platform.Abstractions.Models
{
    /// <summary>
    /// The reason a promise is rejected: an error type the page can test and a message.
    /// </summary>
    public class JsApiErrorResponse
    {
        public string Type { get; set; }
        public string Message { get; set; }
    }
}

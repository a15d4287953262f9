/*
 * Handles showLoadingIndicator by sending a ShowLoadingIndicatorMessage that carries the request's
 * Title, and returns null instead of resolving a promise.
 */
using Access.Mobile.Platform.Abstractions.Interfaces;
using Access.Mobile.Platform.Abstractions.Messaging;
using Access.Mobile.Platform.Extensions.JsApi;
using Access.Mobile.Platform.Models;
using System.Threading.Tasks;

namespace Access.Mobile.Platform.JsApi.Events
{
    public class ShowLoadingIndicatorEvent : IJsApiEvent
    {
        private readonly IMessagingService _messagingService;

        public string FunctionName => "showLoadingIndicator";

        public ShowLoadingIndicatorEvent(IMessagingService messagingService)
        {
            _messagingService = messagingService;
        }

        public async Task<string> HandleAsync(string request)
        {
            var parameters = request.Deserialize<JsApiRequestParameters>();
            // A request that deserializes to null still shows the indicator, with a null title.
            _messagingService.Send(new ShowLoadingIndicatorMessage(parameters?.Title));

            return null;
        }
    }
}

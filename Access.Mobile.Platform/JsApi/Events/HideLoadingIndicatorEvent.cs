/*
 * Handles hideLoadingIndicator by sending a HideLoadingIndicatorMessage; the request content is
 * never read.
 */
using Access.Mobile.Platform.Abstractions.Interfaces;
using Access.Mobile.Platform.Abstractions.Messaging;
using System.Threading.Tasks;

namespace Access.Mobile.Platform.JsApi.Events
{
    public class HideLoadingIndicatorEvent : IJsApiEvent
    {
        private readonly IMessagingService _messagingService;

        public string FunctionName => "hideLoadingIndicator";

        public HideLoadingIndicatorEvent(IMessagingService messagingService)
        {
            _messagingService = messagingService;
        }

        public async Task<string> HandleAsync(string request)
        {
            _messagingService.Send(new HideLoadingIndicatorMessage());

            // Null is returned instead of a promise result, so this call gives the web app no
            // resolution value.
            return null;
        }
    }
}

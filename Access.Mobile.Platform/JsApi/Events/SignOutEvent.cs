/*
 * Handles signOut by sending a SignUserOutMessage; the request body is never read and null is
 * returned.
 */
using Access.Mobile.Platform.Abstractions.Interfaces;
using Access.Mobile.Platform.Abstractions.Messaging;
using Access.Mobile.Platform.Interfaces;
using System.Threading.Tasks;

namespace Access.Mobile.Platform.JsApi.Events
{
    public class SignOutEvent : IJsApiEvent
    {
        private readonly IMessagingService _messagingService;

        public SignOutEvent(IMessagingService messagingService)
        {
            _messagingService = messagingService;
        }

        public string FunctionName => "signOut";

        public async Task<string> HandleAsync(string request)
        {
            _messagingService.Send(new SignUserOutMessage());

            return null;
        }
    }
}

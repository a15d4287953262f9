/*
 * Handles reloadWebApp by showing a confirmation alert built from the request's title, message,
 * accept and cancel texts, and sending a ReloadWebAppMessage only if the user accepts. Every path
 * returns null, so no promise result is produced.
 */
using System.Threading.Tasks;
using Access.Mobile.Platform.Abstractions.Interfaces;
using Access.Mobile.Platform.Abstractions.Messaging;
using Access.Mobile.Platform.Extensions.JsApi;
using Access.Mobile.Platform.Models;

namespace Access.Mobile.Platform.JsApi.Events
{
    public class ReloadWebAppEvent : IJsApiEvent
    {
        private readonly IMessagingService _messagingService;
        private readonly IUiService _uiService;

        public ReloadWebAppEvent(IMessagingService messagingService, IUiService uiService)
        {
            _messagingService = messagingService;
            _uiService = uiService;
        }

        public string FunctionName => "reloadWebApp";

        public async Task<string> HandleAsync(string request)
        {
            var parameters = request.Deserialize<JsApiRequestParameters>();

            if(_uiService.IsAlertCurrentlyDisplayed)
            {
                //Currently only a reload alert is presented from this handler.  In the event that a custom alert (of a different kind) is displayed, allow it to invoke the alert
                return null;
            }

            // All four alert texts must be present; if any is null, no alert is shown and nothing
            // reloads.
            if(parameters == null || parameters.Alert == null || parameters.Alert.Title == null || parameters.Alert.Message == null || parameters.Alert.Accept == null || parameters.Alert.Cancel == null)
            {
                return null;
            }

            bool? doReload = await _uiService.DisplayConfirmationAlertAsync(parameters.Alert.Title, parameters.Alert.Message, parameters.Alert.Accept, parameters.Alert.Cancel);

            // Both a cancel (false) and no answer (null) leave the web app as it is.
            if(doReload == false || doReload == null)
            {
                return null;
            }

            _messagingService.Send(new ReloadWebAppMessage());

            return null;
        }
    }
}

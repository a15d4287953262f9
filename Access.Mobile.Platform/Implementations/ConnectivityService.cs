/*
 * Reports the device's network access state through Xamarin.Essentials Connectivity and pushes
 * each change to the web app. The constructor subscribes to the static ConnectivityChanged event.
 * On each change, the handler first sends a ConnectivityChangedMessage. It then builds a
 * JavaScript call that carries the status string from GetConnectionStatus and sends that call for
 * native evaluation.
 */
using Access.Mobile.Platform.Abstractions.Interfaces;
using Access.Mobile.Platform.Abstractions.Messaging;
using System.Linq;
using Xamarin.Essentials;

namespace Access.Mobile.Platform.Implementations
{
    public class ConnectivityService : IConnectivityService
    {
        private readonly IMessagingService _messagingService;

        public ConnectivityService(IMessagingService messagingService)
        {
            _messagingService = messagingService;

            // Monitor WebApp's internet connectivity status.
            Connectivity.ConnectivityChanged += Connectivity_ConnectivityChanged;
        }

        public string GetConnectionStatus()
        {
            string networkAccess = Connectivity.NetworkAccess.ToString();
            // Lower-cases only the first character of the enum name, so Internet becomes internet
            // and ConstrainedInternet becomes constrainedInternet.
            return $"{networkAccess.First().ToString().ToLowerInvariant()}{networkAccess.Substring(1)}";
        }

        public bool HasInternetConnection()
        {
            return Connectivity.NetworkAccess == NetworkAccess.Internet;
        }

        /// <summary>
        /// Notifies the WebApp of a change in connectivity.
        /// </summary>
        private void Connectivity_ConnectivityChanged(object sender, ConnectivityChangedEventArgs e)
        {
            _messagingService.Send(new ConnectivityChangedMessage());

            string networkAccess = GetConnectionStatus();

            string javascriptStatement = "window.MobileApi.connectionStatusChangedEvent('" + networkAccess + "')";

            _messagingService.Send(new EvaluateJavascriptNativelyMessage(javascriptStatement));
        }
    }
}

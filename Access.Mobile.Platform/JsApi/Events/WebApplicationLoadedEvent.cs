/*
 * Handles webApplicationLoaded by gathering the native side's state into one
 * WebApplicationLoadedEventArgs and resolving the caller's promise with it. That state covers the
 * OS theme, top bar height, any pending notification and universal link, platform and screen
 * details, connection status, biometric preference and availability, and the PIN security setting.
 * Only after this object is built does the handler mark the web app as in the foreground, clear
 * the notification service and send a WebApplicationLoadedMessage.
 */
using System;
using System.Threading.Tasks;
using Access.Mobile.Platform.Abstractions.Interfaces;
using Access.Mobile.Platform.Abstractions.Messaging;
using Access.Mobile.Platform.Extensions.JsApi;
using Access.Mobile.Platform.Helpers;
using Access.Mobile.Platform.Interfaces;
using Access.Mobile.Platform.Models;
using Access.Mobile.Platform.Models.Js;

namespace Access.Mobile.Platform.JsApi.Events
{
    public class WebApplicationLoadedEvent : IJsApiEvent
    {
        private readonly IDeviceService _deviceService;
        private readonly INotificationService _notificationService;
        private readonly IMessagingService _messagingService;
        private readonly IUiService _uiService;
        private readonly IXamarinService _xamarinService;
        private readonly IConnectivityService _connectivityService;
        private readonly IPreferenceService _preferenceService;
        private readonly ISecurityService _securityService;

        public string FunctionName => "webApplicationLoaded";

        public WebApplicationLoadedEvent(IDeviceService deviceService, INotificationService notificationService, IMessagingService messagingService, IUiService uiService, IXamarinService xamarinService, IConnectivityService connectivityService, IPreferenceService preferenceService, ISecurityService securityService)
        {
            _deviceService = deviceService;
            _notificationService = notificationService;
            _messagingService = messagingService;
            _uiService = uiService;
            _xamarinService = xamarinService;
            _connectivityService = connectivityService;
            _preferenceService = preferenceService;
            _securityService = securityService;
        }

        public async Task<string> HandleAsync(string request)
        {
            var parameters = request.Deserialize<JsApiRequestParameters>();

            // The initializer runs in order, so the theme and biometry-availability awaits happen
            // one after the other. PinSecure comes from a fixed app setting, not from the security
            // service.
            var eventArgs = new WebApplicationLoadedEventArgs
            {
                Theme = await _deviceService.GetOperatingSystemThemeAsync(),
                PaddingForTopBar = _deviceService.GetTopBarHeight(),
                Notification = _notificationService.Notification,
                UniversalLink = _notificationService.UniversalLink,
                PlatformInfo = new PlatformInfo
                {
                    PlatformVersion = _deviceService.GetApplicationVersion(),
                    DevicePlatform = _xamarinService.GetDevicePlatform().ToString(),
                    DeviceVersion = _xamarinService.GetDeviceVersion()
                },
                ScreenInfo = new ScreenInfo
                {
                    ScreenHeight = _xamarinService.GetMainPageHeight(),
                    ScreenWidth = _xamarinService.GetMainPageWidth(),
                    DisplayOrientation = _xamarinService.GetDisplayOrientation(),
                    DisplayRotation = _xamarinService.GetDisplayRotation()
                },
                ConnectionStatus = _connectivityService.GetConnectionStatus(),
                BiometricSettings = new BiometricSettings
                {
                    Enabled = _preferenceService.Get(AppConstants.PreferenceServiceKeys.EnableBiomtericSignIn, default(bool)),
                    Supported = await _securityService.IsBiometryAvailableAsync()
                },
                PinSecure = AppConstants.AppSpecificSettings.EnableSecuritySignIn
            };

            // The foreground flag is set only once the web app has reported itself loaded.
            _uiService.IsWebApplicationInForeground = true;
            // Clear runs after Notification and UniversalLink have been copied into eventArgs;
            // moving it earlier would change what the web app receives.
            _notificationService.Clear();

            _messagingService.Send(new WebApplicationLoadedMessage());

            return (parameters?.PromiseId).ResolvePromise(eventArgs);
        }
    }
}

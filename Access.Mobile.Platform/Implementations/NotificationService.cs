/*
 * Keeps push-notification state for the app: the device's notification token in preferences, and a
 * notification that arrived while the web application was not in the foreground. An incoming
 * notification is either forwarded at once to the web view as a JavaScript call or parked in
 * Notification for later pickup. Clear drops the parked notification and the link together. Every
 * public method catches exceptions, reports them to the app center service and returns a fallback
 * instead of throwing.
 */
using System;
using System.Text.Json;
using Access.Mobile.Platform.Abstractions.Interfaces;
using Access.Mobile.Platform.Abstractions.Messaging;
using Access.Mobile.Platform.Helpers;
using Access.Mobile.Platform.Interfaces;
using Access.Mobile.Platform.Models;

namespace Access.Mobile.Platform.Implementations
{
    public class NotificationService : INotificationService
    {
        private readonly IUiService _uiService;
        private readonly IMessagingService _messagingService;
        private readonly IAppCenterService _appCenterService;
        private readonly IPreferenceService _preferenceService;

        public NotificationService
        (
            IMessagingService messagingService,
            IAppCenterService appCenterService,
            IPreferenceService preferenceService,
            IUiService uiService
        )
        {
            _uiService = uiService;
            _messagingService = messagingService;
            _appCenterService = appCenterService;
            _preferenceService = preferenceService;
        }

        public Notification Notification { get; set; }
        public string UniversalLink { get; set; }

        public void Clear()
        {
            Notification = null;
            UniversalLink = null;
        }

        public string GetNotificationToken()
        {
            try
            {
                // default(string) is null, so a missing token and a failed read both return null.
                return _preferenceService.Get(AppConstants.PreferenceServiceKeys.NotificationToken, default(string));
            }
            catch (Exception e)
            {
                _appCenterService.TrackError(e);

                return null;
            }
        }
        public void HandleNotification(Notification notification)
        {
            try
            {
                // Only one parked notification is kept; a later background notification overwrites
                // an earlier one until something reads or clears it.
                if (_uiService.IsWebApplicationInForeground)
                {
                    var notificationJson = JsonSerializer.Serialize(notification);

                    // The serialized JSON is inserted as the call's argument, where it is read as
                    // a JavaScript object literal.
                    _messagingService.Send(new EvaluateJavascriptNativelyMessage($"window.MobileApi.pushNotificationReceivedEvent({notificationJson})"));
                }
                else Notification = notification;
            }
            catch (Exception e)
            {
                _appCenterService.TrackError(e);
            }
        }

        public void SetNotificationToken(string token)
        {
            try
            {
                _preferenceService.Set(AppConstants.PreferenceServiceKeys.NotificationToken, token);
            }
            catch (Exception e)
            {
                _appCenterService.TrackError(e);
            }
        }
    }
}

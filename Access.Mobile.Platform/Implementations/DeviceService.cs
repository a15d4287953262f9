/*
 * Implements the platform-independent part of IDeviceService: platform members stay abstract,
 * while registration builds a request from a stored device id, the notification token, the
 * platform and the application id, and passes it to the network service. Deregistration sends only
 * the stored id. Both calls catch every exception and report it to IAppCenterService, so their
 * callers never see a failure. GetDeviceId is the only place an id is created, on the first
 * registration.
 */
using System;
using System.Threading.Tasks;
using Access.Mobile.Platform.Abstractions.Enums;
using Access.Mobile.Platform.Abstractions.Interfaces;
using Access.Mobile.Platform.Helpers;
using Access.Mobile.Platform.Interfaces;
using Access.Mobile.Platform.Models;

namespace Access.Mobile.Platform.Implementations
{
    /// <summary>
    /// Registers this device for the signed-in user's notifications; each platform supplies the
    /// rest. The device id is made once and kept in preferences.
    /// </summary>
    public abstract class DeviceService : IDeviceService
    {
        private readonly IAppCenterService _appCenterService;
        private readonly IPreferenceService _preferenceService;
        private readonly INetworkService _networkService;
        private readonly INotificationService _notificationService;
        private readonly IXamarinService _xamarinService;

        protected DeviceService
        (
            IAppCenterService appCenterService,
            IPreferenceService preferenceService,
            INetworkService networkService,
            INotificationService notificationService,
            IXamarinService xamarinService
        )
        {
            _appCenterService = appCenterService;
            _preferenceService = preferenceService;
            _networkService = networkService;
            _notificationService = notificationService;
            _xamarinService = xamarinService;
        }

        /// <summary>
        /// Platform projects supply these seven members.
        /// </summary>
        public abstract string GetApplicationVersion();
        public abstract Theme GetOperatingSystemTheme();
        public abstract Task<Theme> GetOperatingSystemThemeAsync();
        public abstract int GetTopBarHeight();
        public abstract void LockOrientation(DisplayOrientation orientation);
        public abstract void UnlockOrientation();
        public abstract DisplayOrientation GetCurrentOrientation();

        /// <summary>
        /// A failure is reported, not thrown, so it never keeps the user from the main page.
        /// </summary>
        public async Task RegisterDeviceForUsersAsync()
        {
            try
            {
                // GetDeviceId runs first in this initializer, so a first registration writes the
                // new id to preferences before the network call.
                await _networkService.RegisterDeviceForUsersAsync(new DeviceRegistrationRequest
                {
                    DeviceId = GetDeviceId(),
                    NotificationToken = _notificationService.GetNotificationToken(),
                    DevicePlatform = _xamarinService.GetDevicePlatform(),
                    ApplicationId = AppConstants.AppSpecificSettings.ApplicationId
                });
            }
            catch (Exception ex)
            {
                _appCenterService.TrackError(ex);
            }
        }

        public async Task DeregisterDeviceForUsersAsync()
        {
            try
            {
                // Reads the id without creating one, so before any registration this passes null
                // to the network service.
                await _networkService.DeregisterDeviceForUsersAsync(_preferenceService.Get(AppConstants.PreferenceServiceKeys.DeviceId, default(Guid?)));
            }
            catch (Exception ex)
            {
                _appCenterService.TrackError(ex);
            }
        }

        private Guid GetDeviceId()
        {
            // A missing key or a failed read both give null, under the preference service's
            // contract.
            var deviceId = _preferenceService.Get(AppConstants.PreferenceServiceKeys.DeviceId, default(Guid?));
            if (deviceId == null)
            {
                deviceId = Guid.NewGuid();
                // Stored so that later registrations and deregistration use the same id; if the
                // write returns false, the next call generates another id.
                _preferenceService.Set(AppConstants.PreferenceServiceKeys.DeviceId, deviceId.Value);
            }

            return deviceId.Value;
        }
    }
}

/*
 * Provides the Android side of the shared device service: app version, the system light or dark
 * theme, status bar height in density-independent units, and orientation locking. Lock and unlock
 * requests go to the activity held by the current-activity service and are remembered, so
 * GetCurrentOrientation reports the last request, not how the device is held. Theme and bar height
 * failures are logged to the error tracker and replaced with fixed fallbacks.
 */
using System.Threading.Tasks;
using Access.Mobile.Platform.Abstractions.Android;
using Access.Mobile.Platform.Abstractions.Enums;
using Access.Mobile.Platform.Abstractions.Interfaces;
using Access.Mobile.Platform.Abstractions.Models;
using Access.Mobile.Platform.Helpers;
using Access.Mobile.Platform.Interfaces;
using Android.OS;
using Android.Content.PM;
using Plugin.CurrentActivity;
using Xamarin.Forms;
using Application = Android.App.Application;

namespace Access.Mobile.Platform.Droid.Implementations
{
    public class DeviceService : Platform.Implementations.DeviceService
    {
        private readonly IAppCenterService _appCenterService;
        private readonly ICurrentActivityService _currentActivityService;
        /// <summary>
        /// The orientation last locked; All once unlocked.
        /// </summary>
        private DisplayOrientation _lockedOrientation;

        public DeviceService
        (
            IAppCenterService appCenterService,
            IPreferenceService preferenceService,
            INetworkService networkService,
            INotificationService notificationService,
            IXamarinService xamarinService,
            ICurrentActivityService currentActivityService
        ) : base(appCenterService, preferenceService, networkService, notificationService, xamarinService)
        {
            _appCenterService = appCenterService;
            _currentActivityService = currentActivityService;
            // The configured default gives GetCurrentOrientation a value before any lock or unlock
            // call.
            _lockedOrientation = AppConstants.AppSpecificSettings.DefaultOrientation;
        }
        public override string GetApplicationVersion()
        {
            return Xamarin.Essentials.AppInfo.VersionString;
        }

        public override Theme GetOperatingSystemTheme()
        {
            return GetSystemTheme();
        }

        public override async Task<Theme> GetOperatingSystemThemeAsync()
        {
            // Runs the same lookup as the synchronous method, but on the UI thread and awaited.
            return await Xamarin.Essentials.MainThread.InvokeOnMainThreadAsync(GetSystemTheme);
        }

        public override int GetTopBarHeight()
        {
            try
            {
                var activity = CrossCurrentActivity.Current.Activity;
                double insetY = activity.Window.DecorView.RootWindowInsets.SystemWindowInsetTop;
                var displayInfo = Xamarin.Essentials.DeviceDisplay.MainDisplayInfo;
                // The inset is in physical pixels, and dividing by density converts it, e.g. 72 px
                // at density 3.0 gives 24.
                var topBarHeight = System.Convert.ToInt32(insetY / displayInfo.Density);
                return topBarHeight;
            }
            catch (System.Exception ex)
            {
                _appCenterService.TrackError(ex);
                // Any failure in the chain, such as insets not yet available, is logged and
                // replaced by 24.
                return 24;
            }
        }

        public override void LockOrientation(DisplayOrientation orientation)
        {
            var activity = _currentActivityService.GetCurrentActivity();
            activity.RequestedOrientation = this.Convert(orientation);
            // This is set only after the request succeeds, so an exception leaves the previous
            // value in place.
            _lockedOrientation = orientation;
        }

        public override void UnlockOrientation()
        {
            var activity = _currentActivityService.GetCurrentActivity();
            // Convert maps All to Unspecified, which hands the orientation choice back to the
            // system.
            activity.RequestedOrientation = this.Convert(DisplayOrientation.All);
            _lockedOrientation = DisplayOrientation.All;
        }

        public override DisplayOrientation GetCurrentOrientation()
        {
            return _lockedOrientation;
        }

        private Theme GetSystemTheme()
        {
            try
            {
                // Light is returned below this API level without reading the configuration.
                if (Build.VERSION.SdkInt >= BuildVersionCodes.Froyo)
                {
                    // NightMask keeps only the night-mode bits of UiMode and discards the
                    // device-type bits.
                    var uiMode = CrossCurrentActivity.Current.AppContext.Resources.Configuration.UiMode &
                                 Android.Content.Res.UiMode.NightMask;
                    switch (uiMode)
                    {
                        case Android.Content.Res.UiMode.NightNo:
                            return Theme.Light;
                        case Android.Content.Res.UiMode.NightYes:
                            return Theme.Dark;
                        default:
                            // Any other night value, such as undefined, is thrown so that the
                            // catch logs it and answers Light.
                            throw new System.NotSupportedException($"UiMode {uiMode} not supported");
                    }
                }

                return Theme.Light;
            }
            catch (System.Exception ex)
            {
                _appCenterService.TrackError(ex);
                return Theme.Light;
            }
        }

        // Android-specific orientation conversion
        private ScreenOrientation Convert(DisplayOrientation orientation)
        {
            switch (orientation)
            {
                case DisplayOrientation.Portrait:
                    return ScreenOrientation.Portrait;
                case DisplayOrientation.Landscape:
                    // SensorLandscape allows either landscape direction, chosen from the sensor.
                    return ScreenOrientation.SensorLandscape;
                default:
                    // All and any other unlisted value clear the lock.
                    return ScreenOrientation.Unspecified;
            }
        }
    }
}

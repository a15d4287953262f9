using System;
using System.Collections.Generic;

using Android.App;
using Android.OS;
using Android.Runtime;
using Android.Webkit;
using Android.Views;
using Android.Content;
using Android.Gms.Common;
using Android.Graphics;
using Android.Widget;
using Android.Content.PM;

using AndroidX.Core.Content;

using LiteDB;

using IdentityModel.OidcClient.Browser;

using Newtonsoft.Json;

using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration.AndroidSpecific;
using Xamarin.Forms.Platform.Android;

using Access.Mobile.Platform.Droid.Helpers;
using Access.Mobile.Platform.Interfaces;
using Access.Mobile.Platform.Droid.Implementations;
using Access.Mobile.Platform.Droid.Interfaces;
using Access.Mobile.Platform.Models;
using Access.Mobile.Platform.Abstractions.Messaging;
using Access.Mobile.Platform.Abstractions.Interfaces;
using Access.Mobile.Platform.Implementations;
using Access.Mobile.Platform.Abstractions.Android;
using Access.Mobile.Platform.Authentication.Abstractions.Android;
using Access.Mobile.Platform.Authentication.Abstractions.Interfaces;

using Microsoft.AppCenter;
using Microsoft.Extensions.DependencyInjection;

using Plugin.CurrentActivity;
using Plugin.Fingerprint;

namespace Access.Mobile.Platform.Droid
{
    /// <summary>
    /// Orientation and screen size changes do not recreate the activity, so OnCreate, subscriptions
    /// and keyboard handling run once per instance. SingleTask sends later intents to OnNewIntent.
    /// </summary>
    [Activity(Label = "Engage", Icon = "@mipmap/icon", RoundIcon = "@mipmap/icon_round", Theme = "@style/MainTheme", MainLauncher = false, Exported = false, LaunchMode = LaunchMode.SingleTask, ScreenOrientation = ScreenOrientation.FullUser, ConfigurationChanges = global::Android.Content.PM.ConfigChanges.Orientation | global::Android.Content.PM.ConfigChanges.ScreenSize)]
    public class MainActivity : FormsAppCompatActivity
    {
        #region Fields

        private int _viewableHeight = 0;
        private FrameLayout.LayoutParams _frameLayoutParams = null;

        #endregion

        #region Methods

        protected override void OnCreate(Bundle savedInstanceState)
        {
            try
            {
#if DEBUG
                Android.Webkit.WebView.SetWebContentsDebuggingEnabled(true);
#endif
                // Toolbar and tab resources must be set before base.OnCreate for Forms to use
                // them.
                ToolbarResource = global::Access.Mobile.Platform.Droid.Resource.Layout.toolbar;
                TabLayoutResource = global::Access.Mobile.Platform.Droid.Resource.Layout.tabs;

                base.OnCreate(savedInstanceState);

                Xamarin.Essentials.Platform.Init(this, savedInstanceState);
                global::Xamarin.Forms.Forms.Init(this, savedInstanceState);

                CrossCurrentActivity.Current.Init(this, savedInstanceState);
                CrossFingerprint.SetCurrentActivityResolver(() => CrossCurrentActivity.Current.Activity);

                AppCenter.Start(Access.Mobile.Platform.Helpers.AppConstants.AppCenterSettings.AndroidAppCenterKey, typeof(Microsoft.AppCenter.Crashes.Crashes), typeof(Microsoft.AppCenter.Analytics.Analytics));

                if (IsPlayServicesAvailable())
                {
                    CreateNotificationChannel();
                }

                // Services resolved below come from App.ServiceProvider, so handling the launch
                // intent and subscribing must stay after this call. The Android registrations are
                // passed in as a delegate.
                LoadApplication(Startup.Init(PlatformSpecificImplementations));

                HandleIntent(Intent);
                
                Xamarin.Forms.Application.Current.On<Xamarin.Forms.PlatformConfiguration.Android>().UseWindowSoftInputModeAdjust(WindowSoftInputModeAdjust.Resize);
                SetUpKeyboardEventHandling();
                
                #region Service Subscriptions

                var messagingService = App.ServiceProvider.GetService<IMessagingService>();

                // Instead of finishing, the activity starts the home screen. The task goes to the
                // background and this singleTask activity stays alive for the next launch.
                messagingService.Subscribe<WebviewCannotGoBackMessage>(this, (sender, data) =>
                {
                    var intent = new Intent(Intent.ActionMain);
                    intent.AddCategory(Intent.CategoryHome);
                    intent.SetFlags(ActivityFlags.NewTask);
                    StartActivity(intent);
                });

                messagingService.Subscribe<PageCanNotGoBackMessage>(this, (sender, data) =>
                {
                    var intent = new Intent(Intent.ActionMain);
                    intent.AddCategory(Intent.CategoryHome);
                    intent.SetFlags(ActivityFlags.NewTask);
                    StartActivity(intent);
                });

                #endregion
            }
            catch (Exception e)
            {
                App.ServiceProvider.GetService<IAppCenterService>()
                    .TrackError(e);
            }
        }

        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] global::Android.Content.PM.Permission[] grantResults)
        {
            // This is forwarded so that Xamarin.Essentials permission requests complete.
            Xamarin.Essentials.Platform.OnRequestPermissionsResult(requestCode, permissions, grantResults);
            base.OnRequestPermissionsResult(requestCode, permissions, grantResults);
        }

        protected override void OnResume()
        {
            base.OnResume();

            App.ServiceProvider.GetService<IMessagingService>()
                .Send(new AndroidOnResumeMessage());

            // This runs on every resume. On Android 13 and later, notification permission is
            // requested again while it is not granted. Recreating a channel with the same ID does
            // not duplicate it.
            if (IsPlayServicesAvailable())
            {
                CreateNotificationChannel();
            }
        }

        protected override void OnDestroy()
        {
            var messagingService = App.ServiceProvider.GetService<IMessagingService>();

            messagingService
                .Unsubscribe<WebviewCannotGoBackMessage>(this);

            messagingService
                .Unsubscribe<PageCanNotGoBackMessage>(this);

            // Unsubscribing happens before the shared database is disposed, and base.OnDestroy
            // comes last.
            messagingService
                .Send(new UnsubscribeFromMessagingServiceMessage());

            var database = App.ServiceProvider.GetService<ILiteDatabase>();
            database.Dispose();

            base.OnDestroy();
        }

        protected override void OnPause()
        {
            // Recorded in UTC when the screen leaves the foreground.
            App.ServiceProvider.GetService<IUiService>().OnSleepTimestamp = DateTime.UtcNow;
            base.OnPause();
        }

        /// <summary>
        /// Base is not called, so Back never finishes this activity directly. The app decides
        /// through messaging, and if it cannot go back it sends one of the two messages handled in
        /// OnCreate.
        /// </summary>
        public override void OnBackPressed()
        {
            App.ServiceProvider.GetService<IMessagingService>()
                .Send(new AndroidBackButtonPressedMessage());
        }

        protected override void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);

            // The browser task is completed for every result code, including a cancelled sign-in.
            if (requestCode == ActivityRequestCodes.ChromeCustomTabBrowser)
            {
                try
                {
                    var browser = (IAndroidBrowser)App.ServiceProvider.GetService<IBrowser>();
                    browser.FinaliseTaskCompletionSource();
                }
                catch (Exception e)
                {
                    App.ServiceProvider.GetService<IAppCenterService>()
                        .TrackError(e);
                }
            }

            if (requestCode == ActivityRequestCodes.GetImageFromLibrary)
            {
                var imageService = App.ServiceProvider.GetService<IImageService>() as IAndroidImageService;

                try
                {
                    if (resultCode == Result.Canceled)
                    {
                        imageService.SetCancelledAsync();
                    }
                    else if (resultCode == Result.Ok && data.ClipData != null)
                    {
                        var clipData = data.ClipData;
                        var items = new List<Android.Net.Uri>();

                        for (var i = 0; i < clipData.ItemCount; i++)
                        {
                            Android.Net.Uri uri = clipData.GetItemAt(i).Uri;
                            items.Add(uri);
                        }

                        imageService.SetResultAsync(items);
                    }
                    else if (resultCode == Result.Ok && data != null)
                    {
                        Android.Net.Uri uri = data.Data;
                        imageService.SetResultAsync(new List<Android.Net.Uri> { uri });
                    }
                    else
                    {
                        imageService.SetErrorAsync("Unknown status");
                    }
                }
                catch (Exception e) 
                {
                    // Failures are passed to the image service rather than rethrown, so its
                    // pending request still completes.
                    imageService.SetErrorAsync(e.Message);
                }
            }

            if (requestCode == ActivityRequestCodes.GetImageFromCamera)
            {
                var imageService = App.ServiceProvider.GetService<IImageService>() as IAndroidImageService;

                try 
                { 
                    if (resultCode == Result.Canceled)
                    {
                        imageService.SetCancelledAsync();
                    }
                    else if (resultCode == Result.Ok)
                    {
                        // The camera result carries no URI, so no list is passed here.
                        imageService.SetResultAsync();
                    }
                    else
                    {
                        imageService.SetErrorAsync("Unknown status");
                    }
                }
                catch (Exception e) 
                {
                    imageService.SetErrorAsync(e.Message);
                }
            }
        }

        protected override void OnNewIntent(Intent intent)
        {
            base.OnNewIntent(intent);
            HandleIntent(intent);
        }

        private void PlatformSpecificImplementations(IServiceCollection serviceCollection)
        {
            serviceCollection.AddSingleton<ICurrentActivityService, CurrentActivityService>();
            serviceCollection.AddSingleton<IDeviceService, Implementations.DeviceService>();
            serviceCollection.AddSingleton<IImageService, ImageService>();
            serviceCollection.AddSingleton<IFileService, Implementations.FileService>();
            serviceCollection.AddSingleton<ISecureStorageService, SecureStorageService>();
            serviceCollection.AddSingleton<ICallbackService, CallbackService>();
        }

        private bool IsPlayServicesAvailable()
        {
            int resultCode = GoogleApiAvailability.Instance.IsGooglePlayServicesAvailable(this);
            if (resultCode != ConnectionResult.Success)
            {
                GoogleApiAvailability.Instance.MakeGooglePlayServicesAvailable(this);
                if (GoogleApiAvailability.Instance.IsUserResolvableError(resultCode))
                {
                    System.Console.WriteLine(GoogleApiAvailability.Instance.GetErrorString(resultCode));
                }
                else
                {
                    // Errors the user cannot resolve close the screen. Both failure paths return
                    // false, so no notification channel is created.
                    Finish();
                }
                return false;
            }
            return true;
        }

        private void CreateNotificationChannel()
        {
            if (Build.VERSION.SdkInt < BuildVersionCodes.O)
            {
                return;
            }

            if (Build.VERSION.SdkInt >= BuildVersionCodes.Tiramisu && CheckSelfPermission(Android.Manifest.Permission.PostNotifications) != Android.Content.PM.Permission.Granted)
            {
                this.RequestPermissions(new string[] { Android.Manifest.Permission.PostNotifications }, 10735);
            }

            var channel = new NotificationChannel("GeneralNotificationChannel", Access.Mobile.Platform.Helpers.AppConstants.AppSpecificSettings.ApplicationName + " notifications", NotificationImportance.Default)
            {
                Description = "All notifications for " + Access.Mobile.Platform.Helpers.AppConstants.AppSpecificSettings.ApplicationName + " will appear on this channel"
            };

            var notificationManager = this.GetSystemService(NotificationService) as NotificationManager;
            notificationManager.CreateNotificationChannel(channel);
        }

        private void HandleIntent(Intent intent)
        {
            try
            {
                // Launches without an action, such as a normal start, are ignored.
                if (intent.Action == null)
                {
                    return;
                }

                if (intent.Action.Equals("noticiation.received", StringComparison.OrdinalIgnoreCase))
                {
                    if (!intent.HasExtra("notification"))
                    {
                        return;
                    }

                    // The extra holds the notification as JSON.
                    var rawNotification = intent.GetStringExtra("notification");

                    var notificationService = App.ServiceProvider.GetService<INotificationService>();
                    var notification = JsonConvert.DeserializeObject<Access.Mobile.Platform.Models.Notification>(rawNotification);

                    notificationService.HandleNotification(notification);
                }

                // This is checked separately from the notification action. A view intent stores
                // its link for the notification service, and a missing URI is ignored.
                if (intent.Action.Equals(Intent.ActionView))
                {
                    if (intent.Data == null)
                    {
                        return;
                    }

                    var notificationService = App.ServiceProvider.GetService<INotificationService>();
                    notificationService.UniversalLink = intent.Data.ToString();
                }
            }
            catch (Exception e)
            {
                App.ServiceProvider.GetService<IAppCenterService>()?
                    .TrackError(e);
            }
        }

        private void SetUpKeyboardEventHandling()
        {
            // This needs the Forms content view, which only exists after LoadApplication, so the
            // call must stay after it in OnCreate.
            FrameLayout content = (FrameLayout)FindViewById(Android.Resource.Id.Content);
            Android.Views.View currentContent = content.GetChildAt(0);
            currentContent.ViewTreeObserver.GlobalLayout += (sender, e) =>
            {
                try
                {
                    var visibleFrame = new Android.Graphics.Rect();

                    currentContent.GetWindowVisibleDisplayFrame(visibleFrame);
                    int viewableHeight = visibleFrame.Bottom;

                    // _viewableHeight starts at 0, so the first layout pass always applies a
                    // height. After that, the content is resized only when the visible bottom edge
                    // moves.
                    if (viewableHeight != _viewableHeight)
                    {
                        int viewHeight = currentContent.RootView.Height;
                        int viewHeightDiff = viewHeight - viewableHeight;

                        // The new height works out to the visible frame's bottom edge. With a 2000
                        // px root view and a keyboard leaving the visible bottom at 1200, the
                        // difference is 800 and the content is set to 1200 px tall.
                        _frameLayoutParams.Height = viewHeight - viewHeightDiff;

                        currentContent.RequestLayout();

                        _viewableHeight = viewableHeight;
                    }
                }
                catch (Exception ex) 
                {
                    App.ServiceProvider.GetService<IAppCenterService>()?
                        .TrackError(ex);
                }
            };

            // The layout params are captured after the listener is attached. The listener only
            // runs on a later layout pass, so by then this field is set.
            _frameLayoutParams = (FrameLayout.LayoutParams)currentContent.LayoutParameters;
        }

        #endregion
    }
}

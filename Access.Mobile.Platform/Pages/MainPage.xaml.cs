/*
 * Hosts the web app inside MainWebView, with a gradient loading background and a logo drawn with
 * SkiaSharp, and wires up services resolved from App.ServiceProvider. The constructor passes those
 * services to a MainPageViewModel, which becomes the binding context. Init must run after
 * construction: it subscribes to messaging-service messages, locks orientation, loads the web app,
 * registers the device and only then records a successful boot. Back navigation uses the web
 * view's history index captured when the web app reports it has loaded, and size changes are
 * forwarded to the page's JavaScript. Sign-out or an unsubscribe message removes every
 * subscription made in Init.
 */
using System;
using System.Text.Json;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using SkiaSharp;
using SkiaSharp.Views.Forms;
using Access.Mobile.Platform.Abstractions.Interfaces;
using Access.Mobile.Platform.ViewModels;
using Access.Mobile.Platform.Abstractions.Messaging;
using Access.Mobile.Platform.Helpers;
using Access.Mobile.Platform.Models.Js;
using Access.Mobile.Platform.Interfaces;
using Microsoft.Extensions.DependencyInjection;
using Access.Mobile.Platform.Authentication.Abstractions.Interfaces;

namespace Access.Mobile.Platform.Pages
{
    public partial class MainPage : ContentPage
    {
        private readonly IDeviceService _deviceService;
        private readonly IMessagingService _messagingService;
        private readonly IUiService _uiService;
        private readonly IXamarinService _xamarinService;
        private readonly IPreferenceService _preferenceService;
        private readonly MainPageViewModel _mainPageViewModel;

        /// <summary>
        /// History index of the web app's home screen, captured on WebApplicationLoadedMessage; it
        /// stays 0 until that message arrives.
        /// </summary>
        private int _initialHomeScreenHistoryIndex;

        /// <summary>
        /// GetService from Microsoft DI returns null for an unregistered service, so a missing
        /// registration surfaces later as a null field, not here.
        /// </summary>
        public MainPage()
        {
            InitializeComponent();
            _deviceService = App.ServiceProvider.GetService<IDeviceService>();
            _messagingService = App.ServiceProvider.GetService<IMessagingService>();
            _uiService = App.ServiceProvider.GetService<IUiService>();
            var appCenterService = App.ServiceProvider.GetService<IAppCenterService>();
            var environmentService = App.ServiceProvider.GetService<IEnvironmentService>();
            var notificationService = App.ServiceProvider.GetService<Access.Mobile.Platform.Interfaces.INotificationService>();
            var networkService = App.ServiceProvider.GetService<Access.Mobile.Platform.Interfaces.INetworkService>();
            _preferenceService = App.ServiceProvider.GetService<IPreferenceService>();
            _xamarinService = App.ServiceProvider.GetService<IXamarinService>();
            var authenticationService = App.ServiceProvider.GetService<IAuthenticationService>();
            var securityService = App.ServiceProvider.GetService<ISecurityService>();
            var connectivityService = App.ServiceProvider.GetService<IConnectivityService>();

            // The view model takes twelve services positionally, so this argument order has to
            // match its constructor.
            _mainPageViewModel = new MainPageViewModel(_messagingService, _deviceService, appCenterService, environmentService, _uiService, notificationService, networkService, _preferenceService, _xamarinService, authenticationService, securityService, connectivityService);
            BindingContext = _mainPageViewModel;
        }

        public async Task Init()
        {
            // Every subscription is keyed on this page, which lets TearDownMessageSubscribing
            // remove them by type alone.
            _messagingService.Subscribe<ResumeApplicationMessage>(this, (sender, data) =>
            {
                // This is really only needed for Android when coming back to the app from being away for so long that you should have to log back in
                GradientBackgroundLoading.StartColor = _uiService.GetResourceFromDictionary<Color>("GradientStartColor");
                GradientBackgroundLoading.EndColor = _uiService.GetResourceFromDictionary<Color>("GradientEndColor");

                // We also need to make sure the logo is drawn at the proper size (and on iPhoneX display properly)
                ProductLogoCanvas.InvalidateSurface();
            });

            _messagingService.Subscribe<AndroidBackButtonPressedMessage>(this, (sender, data) =>
            {
                // If the web view has not yet supplied these navigation delegates, the press is
                // ignored and no WebviewCannotGoBackMessage is sent.
                if (MainWebView.CanGoBack == null ||
                    MainWebView.GetCurrentHistoryIndex == null ||
                    MainWebView.GoBack == null)
                {
                    return;
                }

                // Back navigation stops at the home screen. For example, with a home index of 2,
                // an index of 3 goes back, while an index of 2 sends WebviewCannotGoBackMessage so
                // another handler can decide what the button does.
                if (MainWebView.CanGoBack.Invoke() && MainWebView.GetCurrentHistoryIndex.Invoke() > _initialHomeScreenHistoryIndex)
                {
                    MainWebView.GoBack.Invoke();
                }
                else
                {
                    _messagingService.Send(new WebviewCannotGoBackMessage());
                }
            });

            _messagingService.Subscribe<WebApplicationLoadedMessage>(this, (sender, data) =>
            {
                // Unlike the back-button handler, this does not check whether
                // GetCurrentHistoryIndex is null.
                _initialHomeScreenHistoryIndex = MainWebView.GetCurrentHistoryIndex.Invoke();
            });

            // Both messages remove all five subscriptions, including their own, so each fires at
            // most once per Init.
            _messagingService.Subscribe<SignUserOutMessage>(this, (sender, data) => TearDownMessageSubscribing());
            _messagingService.Subscribe<UnsubscribeFromMessagingServiceMessage>(this, (sender, data) => TearDownMessageSubscribing());

            _deviceService.LockOrientation(AppConstants.AppSpecificSettings.DefaultOrientation);

            // These steps run in sequence, and if either awaited call throws,
            // SuccessfullyBootedOnce is not set.
            await _mainPageViewModel.LoadWebAppForUserAsync();
            await _deviceService.RegisterDeviceForUsersAsync();
            _preferenceService.Set(AppConstants.PreferenceServiceKeys.SuccessfullyBootedOnce, true);
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // Orientation is locked again on every appearance, not just once in Init.
            _deviceService.LockOrientation(AppConstants.AppSpecificSettings.DefaultOrientation);

            switch (Device.RuntimePlatform)
            {
                case Device.Android:
                    // At this point, do nothing
                    break;

                case Device.iOS:
                    // On iOS the overlay buttons are pushed up by the bottom safe-area inset.
                    NoAccessOverlay.SetButtonBottomMargin(this.On<iOS>().SafeAreaInsets().Bottom);
                    NoConnectionOverlay.SetButtonBottomMargin(this.On<iOS>().SafeAreaInsets().Bottom);
                    break;

                default:
                    // At this point, do nothing
                    break;
            }
        }

        /// <summary>
        /// Last allocated size, starting at 0. OnCanvasViewPaintSurface also reads these fields to
        /// tell tablet landscape from portrait.
        /// </summary>
        double width;
        double height;
        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);

            // OnSizeAllocated can repeat with the same size, so the script is sent only when the
            // size actually changes. The values sent come from _xamarinService, not from these
            // parameters.
            if (width != this.width || height != this.height)
            {
                this.width = width;
                this.height = height;

                var screenInformation = new ScreenInfo() { ScreenHeight = _xamarinService.GetMainPageHeight(), ScreenWidth = _xamarinService.GetMainPageWidth(), DisplayOrientation = _xamarinService.GetDisplayOrientation(), DisplayRotation = _xamarinService.GetDisplayRotation() };
                var screenJson = JsonSerializer.Serialize(screenInformation);

                // The serialized ScreenInfo is inlined as a JavaScript object literal argument.
                string jsCommand = $"window.MobileApi.appOnScreenChangeEvent({screenJson})";
                _messagingService.Send(new EvaluateJavascriptNativelyMessage(jsCommand));
            }
        }

        /// <summary>
        /// Removes exactly the five message types subscribed in Init, so calling Init again would
        /// resubscribe to all of them.
        /// </summary>
        private void TearDownMessageSubscribing()
        {
            _messagingService.Unsubscribe<ResumeApplicationMessage>(this);
            _messagingService.Unsubscribe<AndroidBackButtonPressedMessage>(this);
            _messagingService.Unsubscribe<WebApplicationLoadedMessage>(this);
            _messagingService.Unsubscribe<SignUserOutMessage>(this);
            _messagingService.Unsubscribe<UnsubscribeFromMessagingServiceMessage>(this);
        }

        void OnCanvasViewPaintSurface(object sender, SKPaintSurfaceEventArgs args)
        {
            SKImageInfo info = args.Info;
            SKSurface surface = args.Surface;
            SKCanvas canvas = surface.Canvas;

            canvas.Clear();

            // Logo Transformations
            SKRect accessLogoRect, accessTextRect, productTextRect;
            AppConstants.AppFullProductLogoSettings.AccessLogoPath.GetTightBounds(out accessLogoRect);
            AppConstants.AppFullProductLogoSettings.AccessTextPath.GetTightBounds(out accessTextRect);
            AppConstants.AppFullProductLogoSettings.ProductTextPath.GetTightBounds(out productTextRect);

            // Moves the origin to the bottom centre of the canvas. The later Scale and Translate
            // compose with this, so the second translate is measured in path units.
            canvas.Translate(info.Width / 2, info.Height);
            // The terms cancel to productTextRect.Left + productTextRect.Width, the right edge of
            // the product text. For example, a left of 300 and a width of 200 give 500.
            var newLogoWidth = accessLogoRect.Width + (accessTextRect.Left - accessLogoRect.Width) + accessTextRect.Width + (productTextRect.Left - (accessLogoRect.Width + accessTextRect.Width + (accessTextRect.Left - accessLogoRect.Width))) + productTextRect.Width;
            // Fits the logo to the full canvas width. A 1000-pixel-wide canvas and a logo width of
            // 500 give a scale of 2.
            float scale = (float)info.Width / newLogoWidth;

            if (Device.Idiom == TargetIdiom.Tablet)
            {
                // Scale differently for iPads
                if (width > height)
                {
                    // In landscape (width > height) the logo fills 45% of the canvas width. For
                    // example, 2048 * 0.45 = 921.6, which is then divided by newLogoWidth.
                    scale = (float)(Convert.ToSingle(info.Width - info.Width * 0.55) / newLogoWidth);
                }
                else
                {
                    // In portrait the logo fills 55% of the canvas width.
                    scale = (float)(Convert.ToSingle(info.Width - info.Width * 0.45) / newLogoWidth);
                }
            }

            canvas.Scale(scale);

            // Centres the logo horizontally on the origin. Vertically, -MidY * 2 + Top equals
            // -Bottom, so the logo's bottom edge sits on the canvas's bottom edge.
            canvas.Translate(-(accessLogoRect.Left + newLogoWidth) / 2, -accessLogoRect.MidY * 2f + accessLogoRect.Top);

            // Access Logo
            AppConstants.AppFullProductLogoSettings.FullProductLogoPaint.Color = SKColor.Parse(_uiService.GetResourceFromDictionary<Color>("AccessLogoColor").ToHex());
            // The single shared paint is recolored before each path is drawn, so the draw order
            // decides each color, and the paint keeps the last color afterwards.
            canvas.DrawPath(AppConstants.AppFullProductLogoSettings.AccessLogoPath, AppConstants.AppFullProductLogoSettings.FullProductLogoPaint);

            // 'Access' Text
            AppConstants.AppFullProductLogoSettings.FullProductLogoPaint.Color = SKColor.Parse(_uiService.GetResourceFromDictionary<Color>("AccessTextColor").ToHex());
            canvas.DrawPath(AppConstants.AppFullProductLogoSettings.AccessTextPath, AppConstants.AppFullProductLogoSettings.FullProductLogoPaint);

            // Product Text
            AppConstants.AppFullProductLogoSettings.FullProductLogoPaint.Color = SKColor.Parse(_uiService.GetResourceFromDictionary<Color>("ProductTextColor").ToHex());
            // The Xamarin color is converted to a SkiaSharp color by round-tripping through its
            // hex string.
            canvas.DrawPath(AppConstants.AppFullProductLogoSettings.ProductTextPath, AppConstants.AppFullProductLogoSettings.FullProductLogoPaint);
        }
    }
}

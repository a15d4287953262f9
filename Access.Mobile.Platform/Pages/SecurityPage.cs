/*
 * Drives a PIN entry screen: the constructor builds a view model from services taken from the
 * app's service provider and makes it the binding context, and the page then reacts to messages
 * while it is shown. OnAppearing subscribes to resume, digit-entered and invalid-PIN messages, and
 * OnDisappearing removes those same three subscriptions. On iOS, the content margin follows the
 * safe-area insets. On non-phone idioms, OnSizeAllocated rearranges the PIN grid and margins by
 * orientation. The paint handler draws a three-part logo scaled to the canvas width.
 */
using Access.Mobile.Platform.Abstractions.Enums;
using Access.Mobile.Platform.Abstractions.Interfaces;
using Access.Mobile.Platform.Abstractions.Messaging;
using Access.Mobile.Platform.Authentication.Abstractions.Interfaces;
using Access.Mobile.Platform.Helpers;
using Access.Mobile.Platform.ViewModels;
using Microsoft.Extensions.DependencyInjection;
using SkiaSharp;
using SkiaSharp.Views.Forms;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using AppConstants = Access.Mobile.Platform.Helpers.AppConstants;
using DisplayOrientation = Access.Mobile.Platform.Abstractions.Enums.DisplayOrientation;
using Page = Xamarin.Forms.PlatformConfiguration.iOSSpecific.Page;

namespace Access.Mobile.Platform.Pages
{
	[Xamarin.Forms.Xaml.XamlCompilation(Xamarin.Forms.Xaml.XamlCompilationOptions.Compile)]
	public partial class SecurityPage
	{
		public SecurityPageViewModel SecurityPageViewModel { get; set; }

		private readonly IUiService _uiService;
		private readonly IMessagingService _messagingService;
		/// <summary>
		/// Last size laid out by OnSizeAllocated. Both start at zero, so the first real allocation
		/// always triggers a layout pass, and later calls with the same size are skipped.
		/// </summary>
		private double width;
		private double height;
		public SecurityPage(string title)
		{
			InitializeComponent();

			// Lock device orientation.
			if (Device.Idiom == TargetIdiom.Phone)
				App.ServiceProvider.GetService<IDeviceService>().LockOrientation(DisplayOrientation.Portrait);

			// Get services.
			_uiService = App.ServiceProvider.GetService<IUiService>();
			_messagingService = App.ServiceProvider.GetService<IMessagingService>();
			var secureStorageService = App.ServiceProvider.GetService<ISecureStorageService>();
			var navigationService = App.ServiceProvider.GetService<INavigationService>();
			var appCenterService = App.ServiceProvider.GetService<IAppCenterService>();
			var securityService = App.ServiceProvider.GetService<IAuthenticationService>();

			SecurityPageViewModel = new SecurityPageViewModel(title, _messagingService, secureStorageService, navigationService, appCenterService, securityService, _uiService);
			BindingContext = SecurityPageViewModel;
		}

		protected override void OnAppearing()
		{
			base.OnAppearing();

			// On resume, the gradient colours are read again from the resource dictionary and the
			// canvas is invalidated, so the paint handler also re-reads its logo colours.
			_messagingService.Subscribe<ResumeApplicationMessage>(this, (sender, data) =>
			{
				GradientBackground.StartColor = _uiService.GetResourceFromDictionary<Color>("GradientStartColor");
				GradientBackground.EndColor = _uiService.GetResourceFromDictionary<Color>("GradientEndColor");

				ProductLogoCanvas.InvalidateSurface();
			});

			// Subscribe to numbers being entered for the pin.
			_messagingService.Subscribe<PinNumberEnteredMessage>(this, (sender, data) =>
			{
				// NumbersEntered is a count of digits, not the digits themselves, so only the
				// number of filled dots is shown.
				FillPinEntries(data.NumbersEntered);
			});

			// Subscribe to pin being invalid.
			_messagingService.Subscribe<PinInvalidMessage>(this, async (sender, data) =>
			{
				// Shake effect: the offsets alternate sides and shrink from 15 to 10 to 5, at 50
				// ms per step. The last step leaves the grid at +5, so TranslationX is reset to 0
				// afterwards.
				Vibration.Vibrate(300);
				await Pin.TranslateTo(-15, 0, 50);
				await Pin.TranslateTo(15, 0, 50);
				await Pin.TranslateTo(-10, 0, 50);
				await Pin.TranslateTo(10, 0, 50);
				await Pin.TranslateTo(-5, 0, 50);
				await Pin.TranslateTo(5, 0, 50);
				Pin.TranslationX = 0;
			});

			// The insets are applied here and again in OnSizeAllocated, because they can change
			// after the page appears, for example on rotation.
			if (Device.RuntimePlatform == Device.iOS)
				MainContent.Margin = new Thickness(On<Xamarin.Forms.PlatformConfiguration.iOS>().SafeAreaInsets().Left, On<Xamarin.Forms.PlatformConfiguration.iOS>().SafeAreaInsets().Top, On<Xamarin.Forms.PlatformConfiguration.iOS>().SafeAreaInsets().Right, On<Xamarin.Forms.PlatformConfiguration.iOS>().SafeAreaInsets().Bottom);

			if (Device.Idiom == TargetIdiom.Phone)
				App.ServiceProvider.GetService<IDeviceService>().LockOrientation(DisplayOrientation.Portrait);
		}

		protected override void OnDisappearing()
		{
			// Without these calls the handlers would keep touching this page's controls after it
			// leaves the screen.
			_messagingService.Unsubscribe<ResumeApplicationMessage>(this);
			_messagingService.Unsubscribe<PinNumberEnteredMessage>(this);
			_messagingService.Unsubscribe<PinInvalidMessage>(this);

			base.OnDisappearing();
		}

		protected override void OnSizeAllocated(double width, double height)
		{
			base.OnSizeAllocated(width, height);

			if (Device.RuntimePlatform == Device.iOS)
				MainContent.Margin = new Thickness(On<Xamarin.Forms.PlatformConfiguration.iOS>().SafeAreaInsets().Left, On<Xamarin.Forms.PlatformConfiguration.iOS>().SafeAreaInsets().Top, On<Xamarin.Forms.PlatformConfiguration.iOS>().SafeAreaInsets().Right, On<Xamarin.Forms.PlatformConfiguration.iOS>().SafeAreaInsets().Bottom);

			// Phones are locked to portrait, so no layout switch is needed. Returning here also
			// leaves the stored width and height unchanged.
			if (Device.Idiom == TargetIdiom.Phone)
				return;

			if (width != this.width || height != this.height)
			{
				this.width = width;
				this.height = height;

				// Landscape gives the middle PIN column half weight. With a width of 1024, the
				// input grid gets a 384 margin on each side, leaving 256, and the logo gets 307.2
				// on each side, leaving 409.6.
				if (this.width > this.height)
				{
					Pin.ColumnDefinitions.Clear();
					Pin.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });
					Pin.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(0.5, GridUnitType.Star) });
					Pin.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });
					InputGrid.Margin = new Thickness(width * 0.375, 0, width * 0.375, 0);
					ProductLogoCanvas.Margin = new Thickness(width * 0.3, 0, width * 0.3, 0);
				}
				else
				{
					Pin.ColumnDefinitions.Clear();
					Pin.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });
					Pin.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });
					Pin.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });
					// Portrait example: with a width of 768, the input grid gets 230.4 on each
					// side, leaving 307.2, and the logo gets 172.8 on each side, leaving 422.4.
					InputGrid.Margin = new Thickness(width * 0.30, 0, width * 0.30, 0);
					ProductLogoCanvas.Margin = new Thickness(width * 0.225, 0, width * 0.225, 0);
				}
			}
		}

		void OnCanvasViewPaintSurface(object sender, SKPaintSurfaceEventArgs args)
		{
			var info = args.Info;
			var surface = args.Surface;
			var canvas = surface.Canvas;

			canvas.Clear();

			AppConstants.AppFullProductLogoSettings.AccessLogoPath.GetTightBounds(out var accessLogoBounds);
			AppConstants.AppFullProductLogoSettings.AccessTextPath.GetTightBounds(out var accessTextBounds);
			AppConstants.AppFullProductLogoSettings.ProductTextPath.GetTightBounds(out var productTextBounds);

			// Moves the origin to the canvas centre before scaling, so later translations are in
			// scaled path units.
			canvas.Translate(info.Width / 2, info.Height / 2);

			// Algebraically this reduces to productTextBounds.Left + productTextBounds.Width, the
			// right edge of the product text measured from x = 0. For example, a left of 300 and a
			// width of 200 give 500.
			float composedBoundsWidth = accessLogoBounds.Width + (accessTextBounds.Left - accessLogoBounds.Width) + accessTextBounds.Width + ((productTextBounds.Left - (accessLogoBounds.Width + accessTextBounds.Width + (accessTextBounds.Left - accessLogoBounds.Width)))) + productTextBounds.Width;

			// Fits the composed logo to the canvas width. A 1000-pixel canvas and a composed width
			// of 500 give a scale of 2.
			float scale = info.Width / composedBoundsWidth;

			canvas.Scale(scale);

			// Shifts left by half of the logo's left edge plus the composed width, and up by the
			// logo's vertical midpoint. With a left edge of 0 and a width of 500, x from 0 to 500
			// becomes -250 to 250 around the centre.
			canvas.Translate(-1 * (accessLogoBounds.Left + composedBoundsWidth) / 2, -1 * accessLogoBounds.MidY);

			// All three paths share one paint object, so each colour must be set immediately
			// before its own DrawPath call.
			AppConstants.AppFullProductLogoSettings.FullProductLogoPaint.Color = SKColor.Parse(_uiService.GetResourceFromDictionary<Color>("AccessLogoColor").ToHex());
			canvas.DrawPath(AppConstants.AppFullProductLogoSettings.AccessLogoPath, AppConstants.AppFullProductLogoSettings.FullProductLogoPaint);

			AppConstants.AppFullProductLogoSettings.FullProductLogoPaint.Color = SKColor.Parse(_uiService.GetResourceFromDictionary<Color>("AccessTextColor").ToHex());
			canvas.DrawPath(AppConstants.AppFullProductLogoSettings.AccessTextPath, AppConstants.AppFullProductLogoSettings.FullProductLogoPaint);

			AppConstants.AppFullProductLogoSettings.FullProductLogoPaint.Color = SKColor.Parse(_uiService.GetResourceFromDictionary<Color>("ProductTextColor").ToHex());
			canvas.DrawPath(AppConstants.AppFullProductLogoSettings.ProductTextPath, AppConstants.AppFullProductLogoSettings.FullProductLogoPaint);
		}

		private void FillPinEntries(int numbersEntered)
		{
			// Expects EnteredPin to have at least SecurityPinLength Button children. With a length
			// of 4 and 2 entered, dots 0 and 1 are filled and 2 and 3 become transparent. A count
			// of 0 clears all of them.
			for (var i = 0; i < AppConstants.AppSpecificSettings.SecurityPinLength; i++)
			{
				if (i < numbersEntered)
					((Button)EnteredPin.Children[i]).BackgroundColor = _uiService.GetResourceFromDictionary<Color>("PrimaryFontColor");
				else
					((Button)EnteredPin.Children[i]).BackgroundColor = Color.Transparent;
			}
		}
	}
}

using System;
using System.Threading.Tasks;
using Access.Mobile.Platform.Abstractions.Enums;
using Access.Mobile.Platform.Abstractions.Interfaces;
using Access.Mobile.Platform.Abstractions.Messaging;
using Access.Mobile.Platform.Authentication.Abstractions.Enums;
using Access.Mobile.Platform.Authentication.Abstractions.Interfaces;
using Access.Mobile.Platform.Helpers;
using Access.Mobile.Platform.Pages;
using Access.Mobile.Platform.Themes;
using Microsoft.Extensions.DependencyInjection;
using Xamarin.Forms;

namespace Access.Mobile.Platform
{
    public class App : Application
    {
        /// <summary>
        /// Built by Startup.Init before the app is created.
        /// </summary>
        public static IServiceProvider ServiceProvider { get; set; }

        public App()
        {
            Resources.MergedDictionaries.Add(new Fonts());
            Resources.MergedDictionaries.Add(ServiceProvider.GetService<IDeviceService>().GetOperatingSystemTheme() == Theme.Dark
                ? new DarkTheme()
                : new LightTheme());

            MainPage = new EntryPage();
        }

        protected override async void OnStart()
        {
            var authenticationService = ServiceProvider.GetService<IAuthenticationService>();

            try
            {
                if (AppConstants.AppSpecificSettings.AllowsAutomaticSignIn && await SignInWithStoredTokenAsync())
                {
                    await ServiceProvider.GetService<INavigationService>().NavigateToMainPage();
                    return;
                }
            }
            catch (Exception ex)
            {
                ServiceProvider.GetService<IAppCenterService>().TrackError(ex);
            }

            authenticationService.NavigateToLoginPage();
        }

        protected override void OnSleep()
        {
            ServiceProvider.GetService<IMessagingService>().Send(new OnSleepMessage());
        }

        protected override void OnResume()
        {
            ServiceProvider.GetService<IMessagingService>().Send(new ResumeApplicationMessage());
        }

        /// <summary>
        /// With PIN security on, the stored refresh token is used only once a PIN is set up and the
        /// user passes it; a failed or cancelled check signs the user out, as on resume.
        /// </summary>
        private async Task<bool> SignInWithStoredTokenAsync()
        {
            if (AppConstants.AppSpecificSettings.EnableSecuritySignIn)
            {
                // Without a PIN, or without a stored sign-in, the login page leads on (to PIN setup
                // when none was set up).
                if (!ServiceProvider.GetService<IPreferenceService>().Get(AppConstants.PreferenceServiceKeys.SuccessfullySetupPIN, false) ||
                    string.IsNullOrEmpty(await ServiceProvider.GetService<ISecureStorageService>().GetAsync("refresh_token")))
                {
                    return false;
                }

                var authentication = await ServiceProvider.GetService<ISecurityService>().AuthenticateAsync("Sign in", "Verifying identity for sign in.", "Use PIN");
                if (!authentication.Authenticated)
                {
                    await ServiceProvider.GetService<IAuthenticationService>().LogoutAsync();
                    return false;
                }
            }

            return await ServiceProvider.GetService<IAuthenticationService>().AuthenticateWithRefreshTokenAsync() == LoginResult.Successful;
        }
    }
}

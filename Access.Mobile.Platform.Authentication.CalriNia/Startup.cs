/*
 * Adds the CalriNia login pieces to a dependency injection container through an extension method
 * on IServiceCollection. The event handler, services and browser are singletons shared by every
 * consumer, while view models and pages are transient, so each resolve builds a fresh instance.
 * The same collection is returned so calls can chain.
 */
using Access.Mobile.Platform.Abstractions.Interfaces;
using Access.Mobile.Platform.Authentication.Abstractions.Interfaces;
using Access.Mobile.Platform.Authentication.CalriNia.Events;
using Access.Mobile.Platform.Authentication.CalriNia.Implementations;
using Access.Mobile.Platform.Authentication.CalriNia.Interfaces;
using Access.Mobile.Platform.Authentication.CalriNia.ViewModels;
using Access.Mobile.Platform.Authentication.CalriNia.Views;
using IdentityModel.OidcClient.Browser;
using Microsoft.Extensions.DependencyInjection;

namespace Access.Mobile.Platform.Authentication.CalriNia
{
    public static class Startup
    {
        public static IServiceCollection UseCalriNia(this IServiceCollection services)
        {
            // Registered under the IJsApiEvent interface, so resolving IEnumerable<IJsApiEvent>
            // includes it with any other registrations of that interface.
            services.AddSingleton<IJsApiEvent, GetAccessTokenEvent>();

            services.AddSingleton<IAuthenticationService, AuthenticationService>();
            services.AddSingleton<IOidcService, OidcService>();

            services.AddTransient<LoginRegionPageViewModel>();
            services.AddTransient<LoginPageViewModel>();

            services.AddTransient<LoginRegionPage>();
            services.AddTransient<LoginPage>();

#pragma warning disable CS0618 // Type or member is obsolete
            // OidcClient opens its login flow through IBrowser, which is bound here to the Android
            // custom tab browser type.
            services.AddSingleton<IBrowser, Access.Mobile.Platform.Authentication.CalriNia.Droid.ChromeCustomTabBrowser>();
#pragma warning restore CS0618 // Type or member is obsolete

            return services;
        }
    }
}

/*
 * Builds the app's dependency-injection container once and returns the Xamarin.Forms App. The
 * shared services and the twelve web-app action handlers are registered as singletons. Then come
 * UseCalriNia's registrations, a transient HttpClient, the LiteDB database and the fingerprint
 * plugin, and last the platform project's own registrations. Because the platform callback runs
 * last, a registration it makes for an already registered type is the one resolved when a single
 * instance is requested. App.ServiceProvider is assigned before the App is created.
 */
using System;
using System.IO;
using System.Net.Http;
using Access.Mobile.Platform.Abstractions.Interfaces;
using Access.Mobile.Platform.Authentication.CalriNia;
using Access.Mobile.Platform.Implementations;
using Access.Mobile.Platform.Interfaces;
using Access.Mobile.Platform.JsApi.EventHandler;
using Access.Mobile.Platform.JsApi.Events;
using LiteDB;
using Microsoft.Extensions.DependencyInjection;
using Plugin.Fingerprint;

namespace Access.Mobile.Platform
{
    public static class Startup
    {
        /// <summary>
        /// Registers the shared services, then the platform's own, and builds the provider that
        /// every page and service resolves from.
        /// </summary>
        public static App Init(Action<IServiceCollection> platformSpecificImplementations)
        {
            var services = new ServiceCollection();

            services.AddSingleton<IAppCenterService, AppCenterService>();
            services.AddSingleton<IConnectivityService, ConnectivityService>();
            services.AddSingleton<IEnvironmentService, EnvironmentService>();
            services.AddSingleton<IMessagingService, MessagingService>();
            services.AddSingleton<INavigationService, NavigationService>();
            services.AddSingleton<INetworkService, NetworkService>();
            services.AddSingleton<INotificationService, NotificationService>();
            services.AddSingleton<IPlatformService, PlatformService>();
            services.AddSingleton<IPreferenceService, PreferenceService>();
            services.AddSingleton<ISecurityService, SecurityService>();
            services.AddSingleton<IStorageService, StorageService>();
            services.AddSingleton<IUiService, UiService>();
            services.AddSingleton<IXamarinService, XamarinService>();

            // Many classes are registered under one interface, so resolving
            // IEnumerable<IJsApiEvent> gives all twelve in this order, while resolving a single
            // IJsApiEvent gives the last one registered.
            services.AddSingleton<IJsApiEvent, GetPlatformInfoEvent>();
            services.AddSingleton<IJsApiEvent, HapticVibrateEvent>();
            services.AddSingleton<IJsApiEvent, HideLoadingIndicatorEvent>();
            services.AddSingleton<IJsApiEvent, OpenBrowserLinkEvent>();
            services.AddSingleton<IJsApiEvent, OpenDocumentEvent>();
            services.AddSingleton<IJsApiEvent, ReloadWebAppEvent>();
            services.AddSingleton<IJsApiEvent, ResetPinEvent>();
            services.AddSingleton<IJsApiEvent, SetBiometricEnabledEvent>();
            services.AddSingleton<IJsApiEvent, SetOrientationEvent>();
            services.AddSingleton<IJsApiEvent, ShowLoadingIndicatorEvent>();
            services.AddSingleton<IJsApiEvent, SignOutEvent>();
            services.AddSingleton<IJsApiEvent, WebApplicationLoadedEvent>();
            services.AddSingleton<IJsApiEventHandler, JsApiEventHandler>();

            services.UseCalriNia();

            // Each service gets its own client, as each adds the app's user agent to the one it is given.
            services.AddTransient(_ => new HttpClient());
            // The app's data folder; MainActivity disposes the database when it is destroyed.
            services.AddSingleton<ILiteDatabase>(new LiteDatabase(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "LocalData.db")));
            // The plugin's current instance is registered under the static type of
            // CrossFingerprint.Current, and the container hands out that same object.
            services.AddSingleton(CrossFingerprint.Current);

            // Runs after every shared registration, so the platform project can add its own
            // services and replace shared ones.
            platformSpecificImplementations(services);

            // The database instance already exists at this point, but the other singletons are
            // only created on first resolution.
            App.ServiceProvider = services.BuildServiceProvider();

            return new App();
        }
    }
}

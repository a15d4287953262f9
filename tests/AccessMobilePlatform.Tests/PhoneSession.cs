using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using Access.Mobile.Platform.Helpers;
using Phone;
using Servers;
using StandIn;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace AccessMobilePlatform.Tests
{
    /// <summary>
    /// A new phone with the app installed, its default environment pointed at the stand-in
    /// servers, driven by the stand-in phone's commands.
    /// </summary>
    public sealed class PhoneSession : IDisposable
    {
        static readonly Dictionary<FieldInfo, object> _defaults = typeof(AppConstants).GetNestedTypes()
            .SelectMany(t => t.GetFields(BindingFlags.Public | BindingFlags.Static)).ToDictionary(f => f, f => f.GetValue(null));

        public static StandInServers Servers { get; } = StartServers();

        /// <summary>
        /// The page tells the app it has loaded.
        /// </summary>
        public const string WebApplicationLoaded = "js {\"actionType\":\"webApplicationLoaded\",\"promiseId\":\"loaded\"}";

        readonly PhoneUser _phone;

        public PhoneSession(params string[] settings)
        {
            foreach (var field in _defaults)
                field.Key.SetValue(null, field.Value);
            PhoneUser.ApplySetting("DefaultEnvironmentSettings.WebService=" + Servers.BaseUrl + "/");
            PhoneUser.ApplySetting("DefaultEnvironmentSettings.WebAppUrl=" + Servers.BaseUrl + "/remote/mobile/index.html");
            PhoneUser.ApplySetting("DefaultEnvironmentSettings.HandShakeUrl=" + Servers.BaseUrl + "/api/v1/mobile/handshake/");
            PhoneUser.ApplySetting("DefaultIdentitySettings.Identity=" + Servers.BaseUrl + "/");
            foreach (var setting in settings)
                PhoneUser.ApplySetting(setting.Replace("{servers}", Servers.BaseUrl));
            _phone = new PhoneUser();
            Output = _phone.Launch();
        }

        /// <summary>
        /// What the phone printed at launch.
        /// </summary>
        public string Output { get; }

        public string Do(string command) => _phone.Run(command);

        public string Screen => _phone.Screen();

        /// <summary>
        /// Signs in from a login page through the browser.
        /// </summary>
        public string SignIn(string email = "ann@example.com")
        {
            Do("tap SignIn");
            return Do("signin " + email);
        }

        /// <summary>
        /// Signs in and tells the app its web app has loaded, as the page does.
        /// </summary>
        public string SignInToWebApp(string email = "ann@example.com")
        {
            SignIn(email);
            return Do(WebApplicationLoaded);
        }

        /// <summary>
        /// Taps the digits on the PIN page.
        /// </summary>
        public string EnterPin(string digits) => string.Concat(digits.Select(digit => Do("tap " + digit)));

        public void Dispose()
        {
            Handset.KillApp();
            Looper.Settle(TimeSpan.FromSeconds(2));
            SynchronizationContext.SetSynchronizationContext(null);
            Directory.Delete(Handset.DataDirectory, true);
        }

        static StandInServers StartServers()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return StandInServers.StartAsync(port).GetAwaiter().GetResult();
        }
    }
}

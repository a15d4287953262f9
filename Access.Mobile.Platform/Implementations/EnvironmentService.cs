/*
 * Builds the fixed list of server environments the app can use: first an entry made from built-in
 * constants, whose client id, scope and redirect URI depend on whether the device runs iOS, then
 * every entry read from an embedded JSON resource. The list is never changed after construction.
 * The chosen environment is stored only as a name in preferences, so CurrentEnvironment looks it
 * up again on every read, and SwitchEnvironment moves that name to the next entry, wrapping round.
 * The service also builds a user-agent string from device details and stores the chosen region as
 * an integer preference.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using Access.Mobile.Platform.Abstractions.Enums;
using Access.Mobile.Platform.Abstractions.Interfaces;
using Access.Mobile.Platform.Abstractions.Models;
using Access.Mobile.Platform.Helpers;
using Access.Mobile.Platform.Interfaces;

namespace Access.Mobile.Platform.Implementations
{
    /// <summary>
    /// Production comes from AppConstants; further environments come from the Environments.json
    /// settings shipped in the app. The chosen one is kept by name in preferences.
    /// </summary>
    public class EnvironmentService : IEnvironmentService
    {
        private readonly IPreferenceService _preferenceService;
        private readonly IXamarinService _xamarinService;
        /// <summary>
        /// Index 0 is always the built-in entry, because the constructor adds it before the JSON
        /// entries and nothing else changes the list. CurrentEnvironment falls back to it, and
        /// SwitchEnvironment cycles through the list in this order.
        /// </summary>
        private readonly List<AppEnvironment> _environments;

        public EnvironmentService(IPreferenceService preferenceService, IXamarinService xamarinService)
        {
            _preferenceService = preferenceService;
            _xamarinService = xamarinService;

            // The platform is read only once, so the iOS or Android identity values of the
            // built-in entry stay fixed for the life of the service, which Startup registers as a
            // singleton.
            var iOS = xamarinService.GetDevicePlatform() == DevicePlatform.iOS;
            _environments = new List<AppEnvironment>
            {
                new AppEnvironment
                {
                    Name = AppConstants.DefaultEnvironmentSettings.Name,
                    WebService = AppConstants.DefaultEnvironmentSettings.WebService,
                    WebAppUrl = AppConstants.DefaultEnvironmentSettings.WebAppUrl,
                    HandShakeUrl = AppConstants.DefaultEnvironmentSettings.HandShakeUrl,
                    Identity = AppConstants.DefaultIdentitySettings.Identity,
                    ClientId = iOS ? AppConstants.DefaultIdentitySettings.iOSClientId : AppConstants.DefaultIdentitySettings.AndroidClientId,
                    Scope = iOS ? AppConstants.DefaultIdentitySettings.iOSScope : AppConstants.DefaultIdentitySettings.AndroidScope,
                    RedirectUri = iOS ? AppConstants.DefaultIdentitySettings.iOSRedirectUri : AppConstants.DefaultIdentitySettings.AndroidRedirectUri
                }
            };

            // The name must match the embedded resource exactly. If it does not, the stream is
            // null and Deserialize throws ArgumentNullException, so the constructor fails. JSON
            // holding only null also fails, in AddRange.
            using (var settings = typeof(EnvironmentService).Assembly.GetManifestResourceStream("Access.Mobile.Platform.Environments.json"))
            {
                _environments.AddRange(JsonSerializer.Deserialize<List<AppEnvironment>>(settings));
            }
        }

        public AppEnvironment CurrentEnvironment
        {
            get
            {
                var name = _preferenceService.Get(AppConstants.PreferenceServiceKeys.CurrentEnvironment, default(string));
                // A stored name that matches no entry falls back to the built-in entry, and so
                // does the null default when nothing is stored. If two entries share a name, the
                // first one wins.
                return _environments.FirstOrDefault(e => e.Name == name) ?? _environments[0];
            }
        }

        public string GetUserAgent()
        {
            // The result has the form Name/appVersion (platform osVersion; manufacturer model),
            // built from five separate device calls on each use.
            return $"{AppConstants.AppSpecificSettings.ApplicationName}/{_xamarinService.GetApplicationVersion()} " +
                   $"({_xamarinService.GetDevicePlatform()} {_xamarinService.GetDeviceVersion()}; {_xamarinService.GetDeviceManufacturer()} {_xamarinService.GetDeviceModel()})";
        }

        public bool SwitchEnvironment()
        {
            // When the JSON adds no entries, only the built-in one exists, so the method returns
            // false and leaves preferences untouched.
            if (_environments.Count < 2)
            {
                return false;
            }

            // For example, with three entries and the current one at index 2, (2 + 1) % 3 = 0, so
            // the choice wraps back to the built-in entry.
            var next = _environments[(_environments.IndexOf(CurrentEnvironment) + 1) % _environments.Count];

            // Returns whatever the preference service reports for the write. The new environment
            // takes effect on the next read of CurrentEnvironment.
            return _preferenceService.Set(AppConstants.PreferenceServiceKeys.CurrentEnvironment, next.Name);
        }

        public void SwitchRegion(Region region)
        {
            // The region is stored as its integer enum value, so renumbering Region members
            // changes what the stored values mean.
            _preferenceService.Set(AppConstants.PreferenceServiceKeys.CurrentRegion, (int)region);
        }
    }
}

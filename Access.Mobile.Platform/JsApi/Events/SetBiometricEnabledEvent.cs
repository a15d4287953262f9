/*
 * Handles setBiometricEnabled by storing the requested Enabled flag under the biometric sign-in
 * preference key, then resolving the promise with the value read back from preferences. A missing
 * biometric object, or any failure in the preference service, rejects the promise with
 * SetBiometricAuthenticationError.
 */
using System;
using System.Threading.Tasks;
using Access.Mobile.Platform.Abstractions.Interfaces;
using Access.Mobile.Platform.Extensions.JsApi;
using Access.Mobile.Platform.Helpers;
using Access.Mobile.Platform.Models;

namespace Access.Mobile.Platform.JsApi.Events
{
    public class SetBiometricEnabledEvent : IJsApiEvent
    {
        private readonly IPreferenceService _preferenceService;

        public SetBiometricEnabledEvent(IPreferenceService preferenceService)
        {
            _preferenceService = preferenceService;
        }

        public string FunctionName => "setBiometricEnabled";

        public async Task<string> HandleAsync(string request)
        {
            var parameters = request.Deserialize<JsApiRequestParameters>();

            try
            {
                if(parameters?.BiometricAuthentication == null)
                {
                    return (parameters?.PromiseId).RejectPromise("SetBiometricAuthenticationError", "Setting biometric authentication requires a biometricAuthArgs object in the request.");
                }

                // WebApplicationLoadedEvent reads this same key to fill its
                // BiometricSettings.Enabled.
                _preferenceService.Set(AppConstants.PreferenceServiceKeys.EnableBiomtericSignIn, parameters.BiometricAuthentication.Enabled);

                // Reading the value back means the promise reports what the preference store now
                // holds, with false as the default if nothing is stored under the key.
                var result = _preferenceService.Get(AppConstants.PreferenceServiceKeys.EnableBiomtericSignIn, default(bool));

                return (parameters?.PromiseId).ResolvePromise(result);
            }
            catch(Exception)
            {
                return (parameters?.PromiseId).RejectPromise("SetBiometricAuthenticationError", "Unable to switch biometric authentication on or off.");
            }
        }
    }
}

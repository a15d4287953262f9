/*
 * Handles hapticVibrate by triggering long-press haptic feedback and resolving the caller's
 * promise with true.
 */
using System;
using System.Threading.Tasks;
using Access.Mobile.Platform.Abstractions.Interfaces;
using Access.Mobile.Platform.Extensions.JsApi;
using Access.Mobile.Platform.Interfaces;
using Access.Mobile.Platform.Models;
using Xamarin.Essentials;

namespace Access.Mobile.Platform.JsApi.Events
{
    public class HapticVibrateEvent : IJsApiEvent
    {
        private readonly IXamarinService _xamarinService;

        public HapticVibrateEvent(IXamarinService xamarinService)
        {
            _xamarinService = xamarinService;
        }

        public string FunctionName => "hapticVibrate";

        public async Task<string> HandleAsync(string request)
        {
            var parameters = request.Deserialize<JsApiRequestParameters>();

            try
            {
                _xamarinService.PerformHapticFeedback(HapticFeedbackType.LongPress);

                return (parameters?.PromiseId).ResolvePromise(true);
            }
            catch(FeatureNotSupportedException)
            {
                // Devices without haptic support get a distinct HapticNotSupported code, so the
                // web app can tell a missing feature apart from other failures.
                return (parameters?.PromiseId).RejectPromise("HapticNotSupported", "Haptic Feedback is not supported on this device");
            }
            catch(Exception)
            {
                // The FeatureNotSupportedException clause must stay before this general one; any
                // other exception lands here as HapticError.
                return (parameters?.PromiseId).RejectPromise("HapticError", "Unable to perform haptic vibration");
            }
        }
    }
}

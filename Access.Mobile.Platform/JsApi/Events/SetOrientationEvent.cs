/*
 * Handles setOrientation by mapping the requested SetDisplayOrientation to a device service call:
 * Any unlocks rotation, while Portrait and Landscape lock the screen to that orientation. A
 * missing ScreenRequest or Orientation rejects the promise. Any exception thrown by the device
 * service also rejects it, with the exception message. Otherwise the promise is resolved.
 */
using System;
using System.Threading.Tasks;
using Access.Mobile.Platform.Abstractions.Enums;
using Access.Mobile.Platform.Abstractions.Interfaces;
using Access.Mobile.Platform.Extensions.JsApi;
using Access.Mobile.Platform.Models;

namespace Access.Mobile.Platform.JsApi.Events
{
    public class SetOrientationEvent : IJsApiEvent
    {
        private readonly IDeviceService _deviceService;

        public SetOrientationEvent(IDeviceService deviceService)
        {
            _deviceService = deviceService;
        }

        public string FunctionName => "setOrientation";

        public async Task<string> HandleAsync(string request)
        {
            var parameters = request.Deserialize<JsApiRequestParameters>();

            try
            {
                var screenParameters = parameters?.ScreenRequest;

                if (screenParameters == null || screenParameters?.Orientation == null)
                {
                    return (parameters?.PromiseId).RejectPromise("setDisplayOrientationError", "Setting orientation requires a ScreenRequest object argument with a valid Orientation.");
                }

                // An Orientation value outside these three cases changes nothing but still
                // resolves the promise.
                switch (parameters.ScreenRequest.Orientation)
                {
                    case SetDisplayOrientation.Any:
                        _deviceService.UnlockOrientation();
                        break;

                    case SetDisplayOrientation.Portrait:
                        _deviceService.LockOrientation(DisplayOrientation.Portrait);
                        break;

                    case SetDisplayOrientation.Landscape:
                        _deviceService.LockOrientation(DisplayOrientation.Landscape);
                        break;
                }

                // The result is the string "true", built by lower-casing bool.ToString(), unlike
                // the boolean true that HapticVibrateEvent passes.
                return parameters.PromiseId.ResolvePromise(true.ToString().ToLowerInvariant());
            }
            catch (Exception ex)
            {
                return parameters.PromiseId.RejectPromise("setDisplayOrientationError", ex.Message);
            }
        }
    }
}

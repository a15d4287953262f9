/*
 * Answers the web app's getPlatformInfo call with the app version, device platform and device
 * version, taken from the device and Xamarin services. The result is a JavaScript statement that
 * resolves the caller's promise; if any lookup throws, the promise is rejected with a
 * PlatformError instead.
 */
using System;
using System.Threading.Tasks;
using Access.Mobile.Platform.Abstractions.Interfaces;
using Access.Mobile.Platform.Extensions.JsApi;
using Access.Mobile.Platform.Interfaces;
using Access.Mobile.Platform.Models;
using Access.Mobile.Platform.Models.Js;

namespace Access.Mobile.Platform.JsApi.Events
{
    public class GetPlatformInfoEvent : IJsApiEvent
    {
        private readonly IDeviceService _deviceService;
        private readonly IXamarinService _xamarinService;

        public GetPlatformInfoEvent(IDeviceService deviceService, IXamarinService xamarinService)
        {
            _deviceService = deviceService;
            _xamarinService = xamarinService;
        }

        public string FunctionName => "getPlatformInfo";

        public async Task<string> HandleAsync(string request)
        {
            // Deserialization sits outside the try, so a failure here propagates to
            // JsApiEventHandler, which catches and reports it.
            var parameters = request.Deserialize<JsApiRequestParameters>();

            try
            {
                var platformInfo = new PlatformInfo
                {
                    PlatformVersion = _deviceService.GetApplicationVersion(),
                    DevicePlatform = _xamarinService.GetDevicePlatform().ToString(),
                    DeviceVersion = _xamarinService.GetDeviceVersion()
                };

                return (parameters?.PromiseId).ResolvePromise(platformInfo);
            }
            catch(Exception)
            {
                return (parameters?.PromiseId).RejectPromise("PlatformError", "Unable to obtain the platform version");
            }
        }
    }
}

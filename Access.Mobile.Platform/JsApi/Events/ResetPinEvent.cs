/*
 * Handles resetPin by awaiting ISecurityService.ResetAsync and resolving the caller's promise with
 * its result; any exception from the reset rejects the promise with PINResetError.
 */
using System;
using System.Threading.Tasks;
using Access.Mobile.Platform.Abstractions.Interfaces;
using Access.Mobile.Platform.Extensions.JsApi;
using Access.Mobile.Platform.Models;

namespace Access.Mobile.Platform.JsApi.Events
{
    public class ResetPinEvent : IJsApiEvent
    {
        private readonly ISecurityService _securityService;

        public ResetPinEvent(ISecurityService securityService)
        {
            _securityService = securityService;
        }

        public string FunctionName => "resetPin";

        public async Task<string> HandleAsync(string request)
        {
            // Deserialization sits outside the try, so a malformed request is not turned into a
            // rejection here but propagates to the caller.
            var parameters = request.Deserialize<JsApiRequestParameters>();

            try
            {
                var result = await _securityService.ResetAsync();
                return parameters.PromiseId.ResolvePromise(result);
            }
            catch(Exception)
            {
                return (parameters?.PromiseId).RejectPromise("PINResetError", "Unable to reset PIN.");
            }
        }
    }
}

/*
 * Handles openBrowser by opening the requested URL either in an external browser window or in an
 * overlay, depending on the BrowserRequest option. A missing BrowserRequest rejects the promise
 * with browserRequestError, and any exception thrown while opening rejects it with the exception
 * message. Success resolves the promise with true.
 */
using System;
using System.Threading.Tasks;
using Access.Mobile.Platform.Abstractions.Interfaces;
using Access.Mobile.Platform.Extensions.JsApi;
using Access.Mobile.Platform.Interfaces;
using Access.Mobile.Platform.Models;

namespace Access.Mobile.Platform.JsApi.Events
{
    public class OpenBrowserLinkEvent : IJsApiEvent
    {
        private readonly IXamarinService _xamarinService;

        public OpenBrowserLinkEvent(IXamarinService xamarinService)
        {
            _xamarinService = xamarinService;
        }

        public string FunctionName => "openBrowser";

        public async Task<string> HandleAsync(string request)
        {
            var parameters = request.Deserialize<JsApiRequestParameters>();

            try
            {
                if(parameters?.BrowserRequest == null)
                {
                    return (parameters?.PromiseId).RejectPromise("browserRequestError", "Opening a link in a browser requires a BrowserRequest object argument.");
                }

                // Only BrowserOpenOption.External goes to the external window; every other option
                // value falls through to the overlay.
                if (parameters.BrowserRequest.Option == BrowserOpenOption.External)
                {
                    await _xamarinService.OpenBrowserLinkInExternalWindowAsync(parameters.BrowserRequest.Url);
                }
                else
                {
                    await _xamarinService.OpenBrowserLinkInOverlayAsync(parameters.BrowserRequest.Url);
                }

                return parameters.PromiseId.ResolvePromise(true);
            }
            catch(Exception ex)
            {
                // The rejection message is the exception's own text, passed straight to the web
                // app.
                return parameters.PromiseId.RejectPromise("browserRequestError", ex.Message);
            }
        }
    }
}

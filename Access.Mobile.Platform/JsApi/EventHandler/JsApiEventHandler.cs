/*
 * Routes a JSON request from the web app to the registered IJsApiEvent whose FunctionName matches
 * the request's ActionType, and returns that handler's JavaScript string. When no handler matches,
 * it returns a promise rejection if a PromiseId was given, and an alert statement otherwise. Any
 * exception during parsing or handling is reported through IAppCenterService with the raw request
 * attached, and null is returned.
 */
using Access.Mobile.Platform.Abstractions.Interfaces;
using Access.Mobile.Platform.Extensions.JsApi;
using Access.Mobile.Platform.Models;
using Microsoft.Extensions.DependencyInjection;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;

namespace Access.Mobile.Platform.JsApi.EventHandler
{
    public class JsApiEventHandler : IJsApiEventHandler
    {
        private readonly IAppCenterService _appCenterService;

        public JsApiEventHandler(IAppCenterService appCenterService)
        {
            _appCenterService = appCenterService;
        }

        /// <summary>
        /// Processes a JavaScript event triggered from the Web Application
        /// </summary>
        /// <param name="jsEvent">JavaScript Event including event name</param>
        /// <returns>Task</returns>
        public async Task<string> ProcessAsync(string jsEvent)
        {
            try
            {
                var requestParameters = JsonSerializer.Deserialize<JsApiRequestParameters>(jsEvent);
                var service = GetJsApiEvent(requestParameters.ActionType);

                if (service == null)
                {
                    if (!string.IsNullOrWhiteSpace(requestParameters.PromiseId))
                    {
                        return requestParameters?.PromiseId.RejectPromise("FeatureNotFoundError", "Sorry, we cannot complete this request. Please update the app to the latest version to enable all the latest features.");
                    }

                    return "alert('Sorry, we cannot complete this request. Please update the app to the latest version to enable all the latest features.')";
                }

                // The handler receives the raw JSON and deserializes it again itself.
                return await service.HandleAsync(jsEvent);
            }
            catch (Exception ex)
            {
                _appCenterService.TrackError(ex, new Dictionary<string, string>
                {
                    ["jsEvent"] = jsEvent
                });
            }

            return null;
        }

        public virtual IJsApiEvent GetJsApiEvent(string actionType)
        {
            // Resolves every IJsApiEvent from the app's service provider on each call and takes
            // the first whose FunctionName equals actionType, ignoring case, so GetPlatformInfo
            // matches getPlatformInfo. Returns null when none match.
            return App.ServiceProvider.GetServices<IJsApiEvent>().FirstOrDefault(e => e.FunctionName.Equals(actionType, StringComparison.InvariantCultureIgnoreCase));
        }
    }
}

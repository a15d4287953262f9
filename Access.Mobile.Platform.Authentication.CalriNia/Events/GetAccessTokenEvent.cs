/*
 * Answers the script-side "getAccessToken" call. It parses the request for the promise id and asks
 * the authentication service for a token. If none is available, it tries a refresh-token login,
 * then an interactive login if that fails, and asks again. The promise is rejected with
 * "AuthenticationError" when there is still no token, unless offline support is enabled, in which
 * case it is resolved with the empty token.
 */
using System.Threading.Tasks;
using Access.Mobile.Platform.Abstractions.Interfaces;
using Access.Mobile.Platform.Abstractions.Models;
using Access.Mobile.Platform.Authentication.Abstractions.Enums;
using Access.Mobile.Platform.Authentication.Abstractions.Interfaces;
using Access.Mobile.Platform.Extensions.JsApi;
using Access.Mobile.Platform.Models;

namespace Access.Mobile.Platform.Authentication.CalriNia.Events
{
    public class GetAccessTokenEvent : IJsApiEvent
    {
        private readonly IAuthenticationService _authenticationService;
        private readonly IPlatformService _platformService;

        public GetAccessTokenEvent(IAuthenticationService authenticationService, IPlatformService platformService)
        {
            _authenticationService = authenticationService;
            _platformService = platformService;
        }

        public string FunctionName => "getAccessToken";

        public async Task<string> HandleAsync(string request)
        {
            // The parsed parameters may be null, so every reply passes PromiseId through a
            // null-conditional.
            var parameters = EventHelper.Deserialize<JsApiRequestParameters>(request);
            var accessToken = await _authenticationService.GetAccessTokenAsync();

            if (string.IsNullOrEmpty(accessToken))
            {
                // The interactive login runs whenever the refresh attempt is not Successful,
                // including when no refresh token is stored or there is no connection.
                if (await _authenticationService.AuthenticateWithRefreshTokenAsync() != LoginResult.Successful)
                {
                    await _authenticationService.AuthenticateAsync();
                }

                accessToken = await _authenticationService.GetAccessTokenAsync();
            }

            if (string.IsNullOrEmpty(accessToken))
            {
                // With offline support the script gets a resolved promise carrying the null or
                // empty token instead of a rejection.
                if (_platformService.AppSpecificSettings_SupportOffline)
                {
                    return EventHelper.ResolvePromise(parameters?.PromiseId, accessToken);
                }
                
                return EventHelper.RejectPromise(parameters?.PromiseId, "AuthenticationError", "Unable to obtain new AccessToken");
            }

            // ResolvePromise sends the token to the script as a string literal.
            return EventHelper.ResolvePromise(parameters?.PromiseId, accessToken);
        }
    }
}

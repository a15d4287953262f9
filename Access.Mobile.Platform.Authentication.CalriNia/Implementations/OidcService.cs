/*
 * Talks to the current environment's identity provider through IdentityModel. Interactive login
 * goes through OidcClient and the injected browser; refresh and revocation use extension calls on
 * the shared HttpClient. Each method first checks connectivity and, when offline, returns an error
 * response with Error "NoConnection" instead of calling out. Otherwise it converts the library
 * result into an AuthenticationResponse, treating a null result as an error. Refresh and
 * revocation first fetch the discovery document to find their endpoints.
 */
using System;
using System.Net.Http;
using System.Threading.Tasks;
using Access.Mobile.Platform.Abstractions.Interfaces;
using Access.Mobile.Platform.Authentication.CalriNia.Interfaces;
using Access.Mobile.Platform.Authentication.CalriNia.Models;
using IdentityModel;
using IdentityModel.Client;
using IdentityModel.OidcClient;
using IdentityModel.OidcClient.Browser;
using Xamarin.Forms;

namespace Access.Mobile.Platform.Authentication.CalriNia.Implementations
{
    public class OidcService : IOidcService
    {
        private readonly IBrowser _browser;
        private readonly IEnvironmentService _environmentService;
        private readonly IConnectivityService _connectivityService;

        private readonly HttpClient _httpClient;

        public OidcService(
            IBrowser browser,
            IEnvironmentService environmentService,
            IConnectivityService connectivityService,
            HttpClient httpClient)
        {
            _browser = browser;
            _environmentService = environmentService;
            _connectivityService = connectivityService;
            _httpClient = httpClient;

            // The environment's user agent is added to the default headers of _httpClient, so
            // discovery, refresh and revocation requests carry it. TryParseAdd skips a value it
            // cannot parse instead of throwing.
            _httpClient.DefaultRequestHeaders.UserAgent.TryParseAdd(_environmentService.GetUserAgent());
        }

        public async Task<AuthenticationResponse> LoginAsync(string lastLoggedInUserEmail = null)
        {
            if (_connectivityService.HasInternetConnection() == false)
            {
                return new AuthenticationResponse
                {
                    IsError = true,
                    Error = "NoConnection"
                };
            }

            // A new client is built for each login, so it uses whatever environment is current at
            // that moment.
            var oidcClient = new OidcClient(GetOidcClientOptions());
            var loginRequest = new LoginRequest();
            if (!string.IsNullOrEmpty(lastLoggedInUserEmail))
            {
                // The known email is sent as the OIDC login_hint on the front-channel authorize
                // request, and is omitted when no email is known.
                loginRequest.FrontChannelExtraParameters.Add("login_hint", lastLoggedInUserEmail);
            }

            var oidcResult = await oidcClient.LoginAsync(loginRequest);

            var oidcResultUser = oidcResult?.User;
            // With no result, IsError is true and the expiry falls back to the current time. The
            // email comes from the signed-in user's "email" claim, if that claim is present.
            var authenticationResponse = new AuthenticationResponse
            {
                AccessToken = oidcResult?.AccessToken,
                AccessTokenExpiration = oidcResult?.AccessTokenExpiration ?? DateTimeOffset.UtcNow,
                Error = oidcResult?.Error,
                IsError = oidcResult == null || oidcResult.IsError,
                RefreshToken = oidcResult?.RefreshToken,
                Email = oidcResultUser?.FindFirst("email")?.Value
            };
            return authenticationResponse;
        }

        public async Task<AuthenticationResponse> RequestRefreshTokenAsync(string refreshToken)
        {
            if (_connectivityService.HasInternetConnection() == false)
            {
                return new AuthenticationResponse
                {
                    IsError = true,
                    Error = "NoConnection"
                };
            }

            var discoveryDocument = await _httpClient.GetDiscoveryDocumentAsync(_environmentService.CurrentEnvironment?.Identity);
            // The condition is true when the document is null or reports an error; its error and
            // exception, if any, are passed back.
            if (discoveryDocument?.IsError != false)
            {
                return new AuthenticationResponse
                {
                    Error = discoveryDocument?.Error,
                    IsError = true,
                    Exception = discoveryDocument?.Exception
                };
            }

            var refreshTokenResponse = await _httpClient.RequestRefreshTokenAsync(new RefreshTokenRequest
            {
                Address = discoveryDocument.TokenEndpoint,
                ClientId = _environmentService.CurrentEnvironment?.ClientId,
                RefreshToken = refreshToken
            });
            // ExpiresIn is relative, so the absolute expiry is now plus that many seconds: 3600
            // gives an expiry one hour after the response. AuthenticationService stamps its own
            // issue time right afterwards, so its lifetime window is close to ExpiresIn.
            var authenticationResponse = new AuthenticationResponse
            {
                AccessToken = refreshTokenResponse?.AccessToken,
                AccessTokenExpiration = refreshTokenResponse == null ? DateTimeOffset.UtcNow : DateTimeOffset.UtcNow.AddSeconds(refreshTokenResponse.ExpiresIn),
                Error = refreshTokenResponse?.Error,
                IsError = refreshTokenResponse == null || refreshTokenResponse.IsError,
                RefreshToken = refreshTokenResponse?.RefreshToken
            };
            return authenticationResponse;
        }

        public async Task<AuthenticationResponse> RevokeRefreshTokenAsync(string refreshToken)
        {
            if (_connectivityService.HasInternetConnection() == false)
            {
                return new AuthenticationResponse
                {
                    IsError = true,
                    Error = "NoConnection"
                };
            }

            var discoveryDocument = await _httpClient.GetDiscoveryDocumentAsync(_environmentService.CurrentEnvironment.Identity);
            if (discoveryDocument?.IsError != false)
            {
                return new AuthenticationResponse
                {
                    Error = discoveryDocument?.Error,
                    IsError = true,
                    Exception = discoveryDocument?.Exception
                };
            }

            // The token goes to the revocation endpoint, and the response carries only error
            // state, no tokens.
            var refreshTokenResponse = await _httpClient.RevokeTokenAsync(new TokenRevocationRequest
            {
                Address = discoveryDocument.RevocationEndpoint,
                ClientId = _environmentService.CurrentEnvironment.ClientId,
                Token = refreshToken
            });
            var authenticationResponse = new AuthenticationResponse
            {
                Error = refreshTokenResponse?.Error,
                IsError = refreshTokenResponse == null || refreshTokenResponse.IsError,
                Exception = refreshTokenResponse?.Exception
            };
            return authenticationResponse;
        }

        private OidcClientOptions GetOidcClientOptions()
        {
            var currentEnvironment = _environmentService.CurrentEnvironment;
            // Uses hybrid flow with redirect response mode. Authority, client id, scope and
            // redirect URI all come from the current environment and are null when it is unset.
            var oidcClientOptions = new OidcClientOptions
            {
                Authority = currentEnvironment?.Identity,
                ClientId = currentEnvironment?.ClientId,
                Scope = currentEnvironment?.Scope,
                RedirectUri = currentEnvironment?.RedirectUri,
                ResponseMode = OidcClientOptions.AuthorizeResponseMode.Redirect,
                Browser = _browser,
                Flow = OidcClientOptions.AuthenticationFlow.Hybrid
            };
            return oidcClientOptions;
        }
    }
}

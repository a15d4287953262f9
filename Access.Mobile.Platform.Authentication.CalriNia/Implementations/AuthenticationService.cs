/*
 * Keeps the current access token in memory and the refresh token in secure storage. Both come from
 * an interactive OIDC login or a refresh-token exchange, and every outcome is mapped to a
 * LoginResult. AuthenticateAsync and AuthenticateWithRefreshTokenAsync are the only methods that
 * write the token and its issue and expiry times. GetAccessTokenAsync reads them under a
 * single-entry semaphore and starts a refresh once 75% of the lifetime has passed. Exceptions are
 * caught and turned into result values, false or null rather than rethrown, and the last signed-in
 * email is saved as a login hint for later logins.
 */
using System;
using System.Threading.Tasks;
using Access.Mobile.Platform.Abstractions.Interfaces;
using Access.Mobile.Platform.Authentication.Abstractions.Enums;
using Access.Mobile.Platform.Authentication.Abstractions.Interfaces;
using Access.Mobile.Platform.Authentication.CalriNia.Interfaces;
using Access.Mobile.Platform.Authentication.CalriNia.Views;
using Xamarin.Forms;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using System.Threading;

namespace Access.Mobile.Platform.Authentication.CalriNia.Implementations
{
    public class AuthenticationService : IAuthenticationService
    {
        /// <summary>
        /// Preference key; nameof makes its value the identifier's own text.
        /// </summary>
        public const string LastLoggedInUserEmail = nameof(LastLoggedInUserEmail);

        private readonly IAppCenterService _appCenterService;
        private readonly ISecureStorageService _secureStorageService;
        private readonly IOidcService _oidcService;
        private readonly IPreferenceService _preferenceService;
        private readonly IPlatformService _platformService;
        private readonly IServiceProvider _serviceProvider;
        /// <summary>
        /// The initial count of 1 lets only one GetAccessTokenAsync call check or refresh the token
        /// at a time. The login methods themselves do not wait on it.
        /// </summary>
        private readonly SemaphoreSlim _semaphoreSlim = new SemaphoreSlim(1);
        private string _accessToken;
        /// <summary>
        /// _issuedAt is the UTC time at which the response was handled here, not a server claim.
        /// Together with _expiresAt it defines the lifetime that GetAccessTokenAsync measures.
        /// </summary>
        private DateTimeOffset _expiresAt;
        private DateTimeOffset _issuedAt;

        public AuthenticationService(
            IAppCenterService appCenterService,
            ISecureStorageService secureStorageService,
            IOidcService oidcService,
            IPreferenceService preferenceService,
            IPlatformService platformService,
            IServiceProvider serviceProvider)
        {
            _appCenterService = appCenterService;
            _secureStorageService = secureStorageService;
            _oidcService = oidcService;
            _preferenceService = preferenceService;
            _platformService = platformService;
            _serviceProvider = serviceProvider;
        }

        public async Task<LoginResult> AuthenticateAsync()
        {
            try
            {
                var lastLoggedInUserEmail = _preferenceService.Get(LastLoggedInUserEmail, default(string));
                var oidcResponse = await _oidcService.LoginAsync(lastLoggedInUserEmail);
                // Error codes are matched exactly, ordinal and case-sensitive. "NoConnection" is
                // the code OidcService returns when the device is offline.
                if (oidcResponse.IsError)
                {
                    if (string.IsNullOrEmpty(oidcResponse.Error))
                    {
                        return LoginResult.CriticalError;
                    }

                    if (oidcResponse.Error.Equals("UserCancel"))
                    {
                        return LoginResult.Canceled;
                    }

                    if (oidcResponse.Error.Equals("NoConnection"))
                    {
                        return LoginResult.InternetUnavailable;
                    }

                    return LoginResult.CriticalError;
                }

                _accessToken = oidcResponse.AccessToken;
                _issuedAt = DateTimeOffset.UtcNow;
                _expiresAt = oidcResponse.AccessTokenExpiration;
                // A response without a refresh token keeps the one already stored rather than
                // clearing it.
                if (oidcResponse.RefreshToken != null)
                {
                    await _secureStorageService.SetAsync("refresh_token", oidcResponse.RefreshToken);
                }

                // The email is saved only when it is not blank, so a login without an email claim
                // keeps the previous hint.
                if (!string.IsNullOrWhiteSpace(oidcResponse.Email))
                {
                    _preferenceService.Set(LastLoggedInUserEmail, oidcResponse.Email);
                }

                return LoginResult.Successful;
            }
            catch (TaskCanceledException taskCanceledException)
            {
                // A cancellation whose own token was signaled counts as Canceled; any other
                // TaskCanceledException is logged and reported as CriticalError.
                if (taskCanceledException.CancellationToken.IsCancellationRequested)
                {
                    return LoginResult.Canceled;
                }

                _appCenterService.TrackError(taskCanceledException);
                return LoginResult.CriticalError;
            }
            catch (ArgumentOutOfRangeException argumentOutOfRangeException)
            {
                // An ArgumentOutOfRangeException whose parameter name is "offset", compared
                // case-insensitively, is reported as Canceled instead of being logged.
                if (string.Equals(argumentOutOfRangeException.ParamName, "offset", StringComparison.InvariantCultureIgnoreCase))
                {
                    return LoginResult.Canceled;
                }

                _appCenterService.TrackError(argumentOutOfRangeException);
                return LoginResult.CriticalError;
            }
            catch (Exception exception)
            {
                 _appCenterService.TrackError(exception);
                return LoginResult.CriticalError;
            }
        }

        /// <summary>
        /// Runs the interactive login again, with the stored email as hint, to confirm the same
        /// account signs in. It compares emails but never stores the new tokens or updates the
        /// saved email. Offline and every other non-cancel error yield CriticalError.
        /// </summary>
        public async Task<LoginResult> VerifyAuthenticationAsync()
        {
            try
            {
                var lastLoggedInUserEmail = _preferenceService.Get(LastLoggedInUserEmail, default(string));
                var oidcResponse = await _oidcService.LoginAsync(lastLoggedInUserEmail);
                if (oidcResponse.IsError)
                {
                    if (string.IsNullOrEmpty(oidcResponse.Error))
                    {
                        return LoginResult.CriticalError;
                    }

                    if (oidcResponse.Error.Equals("UserCancel"))
                    {
                        return LoginResult.Canceled;
                    }

                    return LoginResult.CriticalError;
                }

                // The comparison is ordinal and case-sensitive, and two null emails count as
                // equal, giving Successful.
                if (!string.Equals(lastLoggedInUserEmail, oidcResponse.Email))
                {
                    return LoginResult.MismatchCredentials;
                }

                return LoginResult.Successful;
            }
            catch (TaskCanceledException taskCanceledException)
            {
                if (taskCanceledException.CancellationToken.IsCancellationRequested)
                {
                    return LoginResult.Canceled;
                }

                _appCenterService.TrackError(taskCanceledException);
                return LoginResult.CriticalError;
            }
            catch (Exception exception)
            {
                _appCenterService.TrackError(exception);
                return LoginResult.CriticalError;
            }
        }

        /// <summary>
        /// Exchanges the stored refresh token for new tokens. An empty stored value, which is also
        /// what LogoutAsync leaves behind, returns NoRefreshToken without a network call.
        /// </summary>
        public async Task<LoginResult> AuthenticateWithRefreshTokenAsync()
        {
            try
            {
                var storedRefreshToken = await _secureStorageService.GetAsync("refresh_token");
                if (string.IsNullOrEmpty(storedRefreshToken))
                {
                    return LoginResult.NoRefreshToken;
                }

                var oidcResponse = await _oidcService.RequestRefreshTokenAsync(storedRefreshToken);
                if (oidcResponse.IsError)
                {
                    if (string.IsNullOrEmpty(oidcResponse.Error))
                    {
                        return LoginResult.CriticalError;
                    }

                    if (oidcResponse.Error.Equals("NoConnection"))
                    {
                        return LoginResult.InternetUnavailable;
                    }

                    return LoginResult.CriticalError;
                }

                _accessToken = oidcResponse.AccessToken;
                _issuedAt = DateTimeOffset.UtcNow;
                _expiresAt = oidcResponse.AccessTokenExpiration;
                if (oidcResponse.RefreshToken != null)
                {
                    await _secureStorageService.SetAsync("refresh_token", oidcResponse.RefreshToken);
                }

                return LoginResult.Successful;
            }
            catch (TaskCanceledException)
            {
                // Cancellation here is reported as CriticalError without being logged.
                return LoginResult.CriticalError;
            }
            catch (Exception exception)
            {
                _appCenterService.TrackError(exception);
                return LoginResult.CriticalError;
            }
        }

        /// <summary>
        /// Asks the server to revoke the stored refresh token and returns whether that request
        /// succeeded.
        /// </summary>
        public async Task<bool> LogoutAsync()
        {
            try
            {
                var oidcResponse = await _oidcService.RevokeRefreshTokenAsync(await _secureStorageService.GetAsync("refresh_token"));

                if (oidcResponse.IsError)
                {
                    return false;
                }

                return true;
            }
            catch (TaskCanceledException)
            {
                return false;
            }
            catch (Exception exception)
            {
                _appCenterService.TrackError(exception);
                return false;
            }
            finally
            {
                // The finally block runs whatever the outcome, so the stored refresh token is
                // blanked even when revocation fails or the device is offline.
                await _secureStorageService.SetAsync("refresh_token", string.Empty);
            }
        }

        /// <summary>
        /// Returns the cached token, a refreshed one, or null. With no token yet, it makes one
        /// refresh-token attempt and returns whatever that leaves, which is null if the attempt
        /// failed.
        /// </summary>
        public async Task<string> GetAccessTokenAsync()
        {
            try
            {
                await _semaphoreSlim.WaitAsync();

                if (_accessToken == null)
                {
                    await AuthenticateWithRefreshTokenAsync();
                    return _accessToken;
                }

                // Example: a token issued at T and expiring at T+3600s gives a cutoff of 2700
                // seconds. Until T+2700s the cached token is returned, and between T+2700s and
                // T+3600s a refresh is attempted. From T+3600s on, null is returned without a
                // refresh, leaving the caller to log in again.
                var seconds = (_expiresAt - _issuedAt).TotalSeconds;
                var now = DateTimeOffset.UtcNow;
                var cutoff = seconds * 0.75;

                if (now <= _issuedAt.AddSeconds(cutoff))
                {
                    return _accessToken;
                }

                // Past the cutoff but before expiry, the token is refreshed within the lock; if the
                // refresh fails, the still-valid current token is returned.
                if (now < _expiresAt)
                {
                    await AuthenticateWithRefreshTokenAsync();
                    return _accessToken;
                }

                return null;
            }
            catch (Exception exception)
            {
                _appCenterService.TrackError(exception);
                return null;
            }
            finally
            {
                // Release also runs on the early returns and after caught exceptions, so the next
                // caller is not left waiting.
                _semaphoreSlim.Release();
            }
        }

        /// <summary>
        /// Replaces the application's root page with a login page resolved from the service
        /// provider. When regional sign-in is enabled, LoginRegionPage is used instead of
        /// LoginPage.
        /// </summary>
        public void NavigateToLoginPage()
        {
            if (_platformService.AppSpecificSettings_SupportRegionalSignIn)
            {
                Xamarin.Forms.Application.Current.MainPage = (LoginRegionPage)_serviceProvider.GetService(typeof(LoginRegionPage));
            }
            else
            {
                Xamarin.Forms.Application.Current.MainPage = (LoginPage)_serviceProvider.GetService(typeof(LoginPage));
            }
        }
    }
}

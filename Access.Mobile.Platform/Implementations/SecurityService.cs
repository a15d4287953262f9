/*
 * Gates access behind a PIN page and optional device biometry. AuthenticateAsync tries a biometric
 * prompt first when the stored biometric sign-in preference is on, and falls back to the PIN page
 * if that prompt does not succeed. SetupAsync creates a PIN, records that in preferences, and then
 * offers a biometric prompt whose success turns that preference on for later AuthenticateAsync
 * calls. ResetAsync re-verifies the signed-in identity before a new PIN can be entered. Each
 * public flow tracks errors and returns an UnknownError result instead of throwing, and each
 * closes the security page in its finally block, even on paths where the page was never opened.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Access.Mobile.Platform.Abstractions.Enums;
using Access.Mobile.Platform.Abstractions.Interfaces;
using Access.Mobile.Platform.Abstractions.Models;
using Access.Mobile.Platform.Authentication.Abstractions.Enums;
using Access.Mobile.Platform.Authentication.Abstractions.Interfaces;
using Access.Mobile.Platform.Helpers;
using Plugin.Fingerprint.Abstractions;

namespace Access.Mobile.Platform.Implementations
{
    public class SecurityService : ISecurityService
    {
        private readonly INavigationService _navigationService;
        private readonly IPreferenceService _preferenceService;
        private readonly IFingerprint _fingerprint;
        private readonly IAppCenterService _appCenterService;
        private readonly IUiService _uiService;
        private readonly IAuthenticationService _authenticationService;

        public SecurityService(INavigationService navigationService,
                               IPreferenceService preferenceService,
                               IFingerprint fingerprint,
                               IAppCenterService appCenterService,
                               IUiService uiService,
                               IAuthenticationService authenticationService)
        {
            _navigationService = navigationService;
            _preferenceService = preferenceService;
            _fingerprint = fingerprint;
            _appCenterService = appCenterService;
            _uiService = uiService;
            _authenticationService = authenticationService;
        }

        /// <summary>
        /// Any exception from the fingerprint plugin is tracked and reported as false, so a failed
        /// check looks the same to callers as biometry that is not available.
        /// </summary>
        public async Task<bool> IsBiometryAvailableAsync()
        {
            try
            {
                return await _fingerprint.IsAvailableAsync();
            }
            catch (Exception ex)
            {
                _appCenterService.TrackError(ex);
                return false;
            }
        }

        /// <summary>
        /// The title, reason, cancel title and cancellation token are passed only to the biometric
        /// prompt. The PIN page receives its own fixed prompt text and no token.
        /// </summary>
        public async Task<SecurityAuthenticationResult> AuthenticateAsync(string title, string reason, string cancelTitle = null, CancellationToken cancellationToken = default)
        {
            try
            {
                // The preference defaults to false when it was never stored, so biometry is
                // skipped until SetupAsync has enabled it.
                if (_preferenceService.Get(AppConstants.PreferenceServiceKeys.EnableBiomtericSignIn, false))
                {
                    // Any biometric status other than Success, such as a cancel or a failed scan,
                    // falls through to the PIN page. The biometric error message is discarded.
                    if ((await AuthenticateViaBiometryAsync(title, reason, cancelTitle, cancellationToken)).Status == SecurityAuthenticationResultStatus.Success)
                    {
                        return new SecurityAuthenticationResult
                        {
                            Status = SecurityAuthenticationResultStatus.Success
                        };
                    }
                }

                // The PIN page's own result is returned unchanged, so its status and message
                // decide the outcome on this path.
                var securityControl = await _navigationService.NavigateToSecurityPageAsync("Please enter PIN");

                return await securityControl.AuthenticateAsync();
            }
            catch (Exception ex)
            {
                _appCenterService.TrackError(ex);

                return new SecurityAuthenticationResult
                {
                    Status = SecurityAuthenticationResultStatus.UnknownError,
                    ErrorMessage = ex.Message
                };
            }
            finally
            {
                // Runs after the return value has been computed. It also runs on the biometric
                // success path, where no page was opened.
                await _navigationService.CloseSecurityPageAsync(true);
            }
        }

        public async Task<SecurityAuthenticationResult> SetupAsync()
        {
            try
            {
                var securityControl = await _navigationService.NavigateToSecurityPageAsync("Please setup a PIN");

                var result = await securityControl.SetupAsync();

                // Only a successful setup records the PIN flag and offers biometry. A cancelled or
                // failed setup result is returned unchanged.
                if (result.Status == SecurityAuthenticationResultStatus.Success)
                {
                    _preferenceService.Set(AppConstants.PreferenceServiceKeys.SuccessfullySetupPIN, true);

                    // Enabling biometric sign-in requires a successful scan at this prompt.
                    // Tapping "Not now" gives a non-Success status and leaves the flag unset. The
                    // prompt's outcome never changes the returned result, but if the prompt
                    // throws, the catch below returns UnknownError even though the PIN flag was
                    // already saved.
                    if ((await AuthenticateViaBiometryAsync("Enable biometric sign in", "Use biometry for future automatic sign in.", "Not now")).Status == SecurityAuthenticationResultStatus.Success)
                    {
                        _preferenceService.Set(AppConstants.PreferenceServiceKeys.EnableBiomtericSignIn, true);
                    }
                }

                return result;
            }
            catch (Exception ex)
            {
                _appCenterService.TrackError(ex);

                return new SecurityAuthenticationResult
                {
                    Status = SecurityAuthenticationResultStatus.UnknownError,
                    ErrorMessage = ex.Message
                };
            }
            finally
            {
                await _navigationService.CloseSecurityPageAsync(true);
            }
        }

        public async Task<SecurityAuthenticationResult> ResetAsync()
        {
            try
            {
                // The identity is re-verified before any PIN page is shown. Only Successful leads
                // to a reset, and every other outcome returns without navigating.
                switch (await _authenticationService.VerifyAuthenticationAsync())
                {
                    case LoginResult.Successful:
                        {
                            var securityControl = await _navigationService.NavigateToSecurityPageAsync("Please enter new PIN");

                            var result = await securityControl.ResetAsync();

                            // An alert is shown for every status except Success and Cancelled,
                            // using the reset control's error message. A user cancel therefore
                            // stays silent.
                            if (result.Status != SecurityAuthenticationResultStatus.Success &&
                                result.Status != SecurityAuthenticationResultStatus.Cancelled)
                            {
                                await _uiService.DisplayAlertAsync("PIN reset failed", result.ErrorMessage, "OK");
                            }

                            return result;
                        }
                    // The verified identity differs from the signed-in user, so no PIN page is
                    // shown and NotCurrentUser is returned.
                    case LoginResult.MismatchCredentials:
                        {
                            return new SecurityAuthenticationResult
                            {
                                Status = SecurityAuthenticationResultStatus.NotCurrentUser,
                                ErrorMessage = "Not possible to reset PIN as the currently signed user is different than the authenticated user."
                            };
                        }
                    case LoginResult.Canceled:
                        {
                            return new SecurityAuthenticationResult
                            {
                                Status = SecurityAuthenticationResultStatus.Cancelled,
                                ErrorMessage = "Security verification cancelled by user."
                            };
                        }
                    // CriticalError maps to AuthenticationFailure. Any other LoginResult value
                    // reaches the default branch and maps to Failed with the same message.
                    case LoginResult.CriticalError:
                        {
                            return new SecurityAuthenticationResult
                            {
                                Status = SecurityAuthenticationResultStatus.AuthenticationFailure,
                                ErrorMessage = "Not possible to reset PIN due to authentication failure."
                            };
                        }
                    default:
                        {
                            return new SecurityAuthenticationResult
                            {
                                Status = SecurityAuthenticationResultStatus.Failed,
                                ErrorMessage = "Not possible to reset PIN due to authentication failure."
                            };
                        }
                }
            }
            catch (Exception ex)
            {
                _appCenterService.TrackError(ex);

                return new SecurityAuthenticationResult()
                {
                    Status = SecurityAuthenticationResultStatus.UnknownError,
                    ErrorMessage = ex.Message,
                };
            }
            finally
            {
                // Also runs when verification did not succeed and no PIN page was opened.
                await _navigationService.CloseSecurityPageAsync(true);
            }
        }

        #region Private methods

        /// <summary>
        /// Exceptions from the plugin are not caught here. They reach the calling method's catch
        /// block.
        /// </summary>
        private async Task<SecurityAuthenticationResult> AuthenticateViaBiometryAsync(string title, string reason, string cancelTitle, CancellationToken cancellationToken = default)
        {
            var authenticationRequestConfig = new AuthenticationRequestConfiguration(title, reason)
            {
                CancelTitle = cancelTitle
            };

            var biometricAuthenticationResult = await _fingerprint.AuthenticateAsync(authenticationRequestConfig, cancellationToken);

            // The status is converted by a numeric cast. The result is only meaningful while each
            // SecurityAuthenticationResultStatus value shares its underlying number with the
            // matching plugin status, for example Success with the plugin's Success.
            return new SecurityAuthenticationResult()
            {
                ErrorMessage = biometricAuthenticationResult.ErrorMessage,
                Status = (SecurityAuthenticationResultStatus)biometricAuthenticationResult.Status
            };
        }

        #endregion
    }
}

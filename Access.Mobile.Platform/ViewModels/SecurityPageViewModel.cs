/*
 * Drives a PIN keypad screen that checks a stored PIN, records a new one, or replaces it, and
 * hands the outcome to the caller as a task. AuthenticateAsync, SetupAsync and ResetAsync each
 * install a handler in PinEnteredActionAsync and a fresh TaskCompletionSource, then return its
 * task. The digit command collects keys and, once the configured PIN length is reached, passes the
 * whole entry to that handler, which completes the task. Setup and reset take the PIN twice: the
 * first entry waits in _passcode until a matching second one is saved to secure storage. Entry
 * progress reaches the view only through messages carrying the digit count, while the label texts
 * are bindable properties.
 */
using System;
using System.ComponentModel;
using System.Threading.Tasks;
using System.Windows.Input;
using Access.Mobile.Platform.Abstractions.Enums;
using Access.Mobile.Platform.Abstractions.Interfaces;
using Access.Mobile.Platform.Abstractions.Messaging;
using Access.Mobile.Platform.Abstractions.Models;
using Access.Mobile.Platform.Authentication.Abstractions.Enums;
using Access.Mobile.Platform.Authentication.Abstractions.Interfaces;
using Access.Mobile.Platform.Extensions.Async;
using Access.Mobile.Platform.Helpers;
using Xamarin.Forms;

namespace Access.Mobile.Platform.ViewModels
{
    /// <summary>
    /// One instance holds a single pending result at a time: starting another mode replaces the
    /// source, and later results go only to the newest task.
    /// </summary>
    public class SecurityPageViewModel : INotifyPropertyChanged, ISecurityControl
    {
        /// <summary>
        /// Digits typed so far, built by string concatenation; null means empty, and null plus a
        /// digit gives just that digit.
        /// </summary>
        string _enteredPasscode;
        /// <summary>
        /// Number of digits in _enteredPasscode; the completion check and the delete step both rely
        /// on it.
        /// </summary>
        int _counter;
        /// <summary>
        /// Wrong PINs in the current authentication; set back to 0 on success, after the limit is
        /// hit, or when a reset finishes.
        /// </summary>
        int _retries;
        /// <summary>
        /// First entry of a setup or reset, held until the confirming entry; null or empty means
        /// the next full entry is taken as the first.
        /// </summary>
        string _passcode;
        string _pinEntryText;
        string _cancelText;
        string _resetText;
        /// <summary>
        /// Result of the current mode; handlers and cancel complete it with TrySetResult, so only
        /// the first outcome counts and later ones are ignored.
        /// </summary>
        TaskCompletionSource<SecurityAuthenticationResult> _taskCompletionSource;

        readonly IMessagingService _messagingService;
        readonly ISecureStorageService _secureStorageService;
        readonly INavigationService _navigationService;
        readonly IAppCenterService _appCenterService;
        readonly IAuthenticationService _authenticationService;
        readonly IUiService _uiService;

        /// <summary>
        /// Bound to the keypad digits; the parameter is the digit text appended to the entry.
        /// </summary>
        public IAsyncCommand<string> NumberEnteredCommand { get; private set; }

        /// <summary>
        /// Cancels at zero digits, otherwise deletes one digit; CancelText shows which of the two a
        /// press will do.
        /// </summary>
        public ICommand CancelCommand { get; private set; }

        public IAsyncCommand ResetCommand { get; private set; }

        /// <summary>
        /// Receives the complete entry; swapped by each mode and by a successful reset sign-in, and
        /// null until a mode starts, in which case full entries are ignored.
        /// </summary>
        public Func<string, Task> PinEnteredActionAsync { get; set; }

        public string CancelText
        {
            get => _cancelText;
            set
            {
                _cancelText = value;
                OnPropertyChanged(nameof(CancelText));
            }
        }

        public string ResetText
        {
            get => _resetText;
            set
            {
                _resetText = value;
                OnPropertyChanged(nameof(ResetText));
            }
        }

        public string PinEntryText
        {
            get => _pinEntryText;
            set
            {
                _pinEntryText = value;

                OnPropertyChanged(nameof(PinEntryText));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The title becomes the initial prompt; commands are wired here, but nothing responds to a
        /// full PIN until a mode method sets PinEnteredActionAsync.
        /// </summary>
        public SecurityPageViewModel(string title, IMessagingService messagingService, ISecureStorageService secureStorageService, INavigationService navigationService, IAppCenterService appCenterService, IAuthenticationService authenticationService, IUiService uiService)
        {
            _messagingService = messagingService;
            _secureStorageService = secureStorageService;
            _navigationService = navigationService;
            _appCenterService = appCenterService;
            _authenticationService = authenticationService;
            _uiService = uiService;
            NumberEnteredCommand = new AsyncCommand<string>(NumberEnteredCommandAsync);
            CancelCommand = new Command(HandleCancelCommand);
            ResetCommand = new AsyncCommand(ResetCommandAsync);
            CancelText = "Cancel";
            ResetText = "Reset";
            PinEntryText = title;

        }

        protected virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        #region Authentication
        public Task<SecurityAuthenticationResult> AuthenticateAsync()
        {
            try
            {
                PinEnteredActionAsync = HandlePinEnteredOnAuthenticateAsync;
                // RunContinuationsAsynchronously keeps the awaiting caller from running inside
                // TrySetResult, so the handler finishes its own clean-up before the caller
                // resumes.
                _taskCompletionSource = new TaskCompletionSource<SecurityAuthenticationResult>(TaskCreationOptions.RunContinuationsAsynchronously);

                return _taskCompletionSource.Task;
            }
            catch (Exception ex)
            {
                // Returns sync unverified task for safety
                return Task.FromResult(new SecurityAuthenticationResult
                {
                    Status = SecurityAuthenticationResultStatus.AuthenticationFailed,
                    ErrorMessage = ex.Message
                });
            }
        }

        public async Task HandlePinEnteredOnAuthenticateAsync(string enteredPasscode)
        {
            try
            {
                // Reads the stored PIN on each attempt, so a PIN saved by setup or reset is used
                // without rebuilding the view model.
                var pin = await _secureStorageService.GetAsync(AppConstants.SecureStorageServiceKeys.SecretPin);

                if (pin.Equals(enteredPasscode))
                {
                    // Pauses for the look-and-feel delay so the full entry is seen before the page
                    // closes.
                    await Task.Delay(AppConstants.AppSpecificSettings.UserLookAndFeelDelayInMs);

                    // Leave Security Page
                    await _navigationService.CloseSecurityPageAsync(true);

                    // Mark as verified
                    _taskCompletionSource.TrySetResult(new SecurityAuthenticationResult
                    {
                        Status = SecurityAuthenticationResultStatus.Authenticated
                    });

                    // A success also restores the full attempt count and empties the entry, so a
                    // later authentication on this page starts from the first digit.
                    _retries = 0;
                    Clear();
                }
                else
                {
                    await Task.Delay(AppConstants.AppSpecificSettings.UserLookAndFeelDelayInMs);

                    // Handle Invalid PassCode
                    InvalidPassCodeEntered();

                    _retries = _retries + 1;

                    // With a limit of 3, the first miss sets _retries to 1 and shows "2 attempts
                    // left.", the second shows "1 attempts left.", and the third reaches the limit
                    // and ends the task.
                    if (_retries < AppConstants.AppSpecificSettings.SecurityPinRetries)
                    {
                        PinEntryText = $"{AppConstants.AppSpecificSettings.SecurityPinRetries - _retries} attempts left.";
                    }
                    else
                    {
                        PinEntryText = "Too many attempts.";

                        // The extra pause keeps "Too many attempts." visible before the caller is
                        // released; the page itself is not closed on this path.
                        await Task.Delay(AppConstants.AppSpecificSettings.UserLookAndFeelDelayInMs);

                        // Mark as TooManyAttempts
                        _taskCompletionSource.TrySetResult(new SecurityAuthenticationResult
                        {
                            Status = SecurityAuthenticationResultStatus.Error,
                            ErrorMessage = "Too many faulty attemtps."
                        });

                        // Zeroing lets a later AuthenticateAsync start with the full count;
                        // further entries still run the handler but cannot change the finished
                        // result.
                        _retries = 0;
                    }
                }
            }
            catch (System.Exception ex)
            {
                // Track error in AppCenter
                _appCenterService.TrackError(ex);

                // A failure from storage, navigation or comparison ends the pending task as
                // AuthenticationFailed instead of leaving it waiting.
                _taskCompletionSource.TrySetResult(new SecurityAuthenticationResult
                {
                    Status = SecurityAuthenticationResultStatus.AuthenticationFailed,
                    ErrorMessage = ex.Message
                });
            }
        }
        #endregion

        #region Setup
        public Task<SecurityAuthenticationResult> SetupAsync()
        {
            try
            {
                // Empty ResetText leaves no reset label while a PIN is being set; the prompt keeps
                // the title the page was built with.
                ResetText = string.Empty;
                PinEnteredActionAsync = HandlePinEnteredOnSetupAsync;
                _taskCompletionSource = new TaskCompletionSource<SecurityAuthenticationResult>(TaskCreationOptions.RunContinuationsAsynchronously);

                return _taskCompletionSource.Task;
            }
            catch (Exception ex)
            {
                // Returns sync unverified task for safety
                return Task.FromResult(new SecurityAuthenticationResult
                {
                    Status = SecurityAuthenticationResultStatus.AuthenticationFailed,
                    ErrorMessage = ex.Message
                });
            }
        }

        /// <summary>
        /// A first full entry is stored and the prompt asks for it again; a matching second entry
        /// is saved and completes the task. For example 1234 then 1234 saves 1234, while 1234 then
        /// 1243 drops _passcode so the next entry counts as a new first PIN.
        /// </summary>
        public async Task HandlePinEnteredOnSetupAsync(string enteredPasscode)
        {
            try
            {
                if (string.IsNullOrEmpty(_passcode))
                {
                    _passcode = enteredPasscode;
                    await Task.Delay(AppConstants.AppSpecificSettings.UserLookAndFeelDelayInMs);

                    PinEntryText = "Please verify PIN";
                    Clear();
                }
                else if (_passcode.Equals(enteredPasscode))
                {
                    // Save new PIN
                    await _secureStorageService.SetAsync(AppConstants.SecureStorageServiceKeys.SecretPin, _passcode);

                    await Task.Delay(AppConstants.AppSpecificSettings.UserLookAndFeelDelayInMs);

                    _taskCompletionSource.TrySetResult(new SecurityAuthenticationResult
                    {
                        Status = SecurityAuthenticationResultStatus.Authenticated
                    });

                    // Clearing _passcode means a later setup or reset on this instance begins with
                    // a first entry again.
                    _passcode = null;
                }
                else
                {
                    // Signals the invalid entry and empties the keypad; unlike authentication,
                    // mismatches are not counted against any limit.
                    InvalidPassCodeEntered();

                    // Restart verification
                    PinEntryText = "PIN's do not match, please retry";

                    _passcode = null;
                }

            }
            catch (System.Exception ex)
            {
                // Dropping the first entry on error means any further entry starts the two-step
                // confirmation from scratch.
                _passcode = null;

                // Track error in AppCenter
                _appCenterService.TrackError(ex);

                _taskCompletionSource.TrySetResult(new SecurityAuthenticationResult
                {
                    Status = SecurityAuthenticationResultStatus.AuthenticationFailed,
                    ErrorMessage = ex.Message
                });
            }
        }
        #endregion

        #region Reset
        public Task<SecurityAuthenticationResult> ResetAsync()
        {
            try
            {
                // Sets the prompt itself, unlike SetupAsync, which keeps whatever title the page
                // was built with.
                PinEntryText = "Please enter new PIN";
                ResetText = string.Empty;
                PinEnteredActionAsync = HandlePinEnteredOnResetAsync;
                _taskCompletionSource = new TaskCompletionSource<SecurityAuthenticationResult>(TaskCreationOptions.RunContinuationsAsynchronously);

                return _taskCompletionSource.Task;
            }
            catch (Exception ex)
            {
                // Track Error
                _appCenterService.TrackError(ex);
                // Returns sync unverified task for safety
                return Task.FromResult(new SecurityAuthenticationResult
                {
                    Status = SecurityAuthenticationResultStatus.AuthenticationFailed,
                    ErrorMessage = ex.Message
                });
            }
        }

        /// <summary>
        /// Same two-entry confirmation as setup; on success it also zeroes _retries and empties the
        /// keypad, since ResetCommandAsync can switch a pending authentication into this handler.
        /// </summary>
        public async Task HandlePinEnteredOnResetAsync(string enteredPasscode)
        {
            try
            {
                if (string.IsNullOrEmpty(_passcode))
                {
                    _passcode = enteredPasscode;
                    await Task.Delay(AppConstants.AppSpecificSettings.UserLookAndFeelDelayInMs);

                    PinEntryText = "Please verify PIN";
                    Clear();
                }
                else if (_passcode.Equals(enteredPasscode))
                {
                    // Save new PIN
                    await _secureStorageService.SetAsync(AppConstants.SecureStorageServiceKeys.SecretPin, _passcode);

                    await Task.Delay(AppConstants.AppSpecificSettings.UserLookAndFeelDelayInMs);

                    _taskCompletionSource.TrySetResult(new SecurityAuthenticationResult
                    {
                        Status = SecurityAuthenticationResultStatus.Authenticated
                    });

                    // A reset reached from authentication ends as a right PIN does: full attempt
                    // count, empty entry.
                    _retries = 0;
                    _passcode = null;
                    Clear();
                }
                else
                {
                    InvalidPassCodeEntered();

                    // Restart verification
                    PinEntryText = "PIN's do not match, please retry";

                    _passcode = null;
                }

            }
            catch (System.Exception ex)
            {
                _passcode = null;

                // Track error in AppCenter
                _appCenterService.TrackError(ex);

                _taskCompletionSource.TrySetResult(new SecurityAuthenticationResult
                {
                    Status = SecurityAuthenticationResultStatus.AuthenticationFailed,
                    ErrorMessage = ex.Message
                });
            }
        }
        #endregion

        /// <summary>
        /// Shared by the wrong-PIN and mismatch paths: the message lets the view show the failure,
        /// then the entry is emptied.
        /// </summary>
        void InvalidPassCodeEntered()
        {
            // Send Message to display invalid passcode
            _messagingService.Send(new PinInvalidMessage());

            Clear();
        }

        /// <summary>
        /// Empties the entry and sends a zero count so the view shows no filled digits; the mode,
        /// _passcode and _retries are left as they are.
        /// </summary>
        void Clear()
        {
            _counter = 0;
            _enteredPasscode = null;
            FillPinEntries(0);

            CancelText = "Cancel";
        }

        /// <summary>
        /// Each key appends its digit and reports the new count; when the count reaches
        /// SecurityPinLength the whole string goes to the current handler. With a length of 4, keys
        /// 1, 2, 3, 4 give "1234" and a count of 4, which is passed on.
        /// </summary>
        async Task NumberEnteredCommandAsync(string entry)
        {
            // Count number of entries
            _counter += 1;

            // Keep track of entered Pin
            _enteredPasscode = _enteredPasscode + entry;

            FillPinEntries(_counter);

            // With at least one digit present the cancel button deletes instead of cancelling.
            CancelText = "Delete";

            // If pin is completed
            if (_counter >= AppConstants.AppSpecificSettings.SecurityPinLength &&
                PinEnteredActionAsync != null)
            {
                await PinEnteredActionAsync(_enteredPasscode);
            }
        }

        /// <summary>
        /// At zero digits this cancels: _passcode is dropped and the pending task, if any, ends as
        /// Cancelled. Otherwise one digit is removed, e.g. "123" with count 3 becomes "12" with
        /// count 2, and the label returns to Cancel when none remain.
        /// </summary>
        void HandleCancelCommand()
        {
            try
            {
                if (_counter == 0)
                {
                    _passcode = null;
                    // Leave Security Page
                    _taskCompletionSource?.TrySetResult(new SecurityAuthenticationResult
                    {
                        Status = SecurityAuthenticationResultStatus.Cancelled,
                        ErrorMessage = "Security verification cancelled by user."
                    });
                }
                else
                {
                    _counter = (_counter == 0) ? 0 : _counter - 1;

                    if (_counter == 0)
                    {
                        CancelText = "Cancel";
                    }

                    // The view update and the trimming both use the decremented count, so the dots
                    // and the string stay the same length.
                    FillPinEntries(_counter);

                    // Remove last entered pin
                    _enteredPasscode = _enteredPasscode.Substring(0, _counter);
                }
            }
            catch (System.Exception ex)
            {
                // Track Error
                _appCenterService.TrackError(ex);
                // A failure while cancelling or deleting ends the pending task as
                // AuthenticationFailed.
                _taskCompletionSource.TrySetResult(new SecurityAuthenticationResult
                {
                    Status = SecurityAuthenticationResultStatus.AuthenticationFailed,
                    ErrorMessage = ex.Message
                });
            }
        }

        /// <summary>
        /// Reset asks the user to sign in again. On Successful, only the handler is swapped; the
        /// pending TaskCompletionSource is kept. This means a task from AuthenticateAsync completes
        /// as Authenticated once the new PIN is saved.
        /// </summary>
        async Task ResetCommandAsync()
        {
            try
            {
                // Signs the user in again; only a Successful result switches the keypad into reset
                // mode.
                var loginResult = await _authenticationService.VerifyAuthenticationAsync();

                switch (loginResult)
                {
                    case LoginResult.Successful:
                        // Digits already typed and _passcode are not cleared here, so the keypad
                        // state carries into reset mode as it stands.
                        ResetText = string.Empty;
                        PinEntryText = "Please enter new PIN";
                        PinEnteredActionAsync = HandlePinEnteredOnResetAsync;
                        break;
                    case LoginResult.MismatchCredentials:
                        // Each non-successful result only shows an alert; the mode and the pending
                        // task stay as they were.
                        await _uiService.DisplayAlertAsync("PIN reset failed", "Not possible to reset PIN as the currently signed user is different than the authenticated user.", "OK");
                        break;
                    case LoginResult.CriticalError:
                        await _uiService.DisplayAlertAsync("PIN reset failed", "Not possible to reset PIN due to authentication failure.", "OK");
                        break;
                    case LoginResult.Canceled:
                        await _uiService.DisplayAlertAsync("PIN reset failed", "Security verification cancelled by user.", "OK");
                        break;
                    // Any other LoginResult value gets the same text as CriticalError.
                    default:
                        await _uiService.DisplayAlertAsync("PIN reset failed", "Not possible to reset PIN due to authentication failure.", "OK");
                        break;
                }
            }
            catch (Exception ex)
            {
                // Errors here are reported and shown but never complete the pending task.
                _appCenterService.TrackError(ex);
                await _uiService.DisplayAlertAsync("PIN reset failed", ex.Message, "OK");
            }
        }

        /// <summary>
        /// Only the count goes to the view, so the message carries no digits of the PIN itself.
        /// </summary>
        void FillPinEntries(int numbersEntered)
        {
            //Send Message to fill pin entries
            _messagingService.Send(new PinNumberEnteredMessage(numbersEntered));
        }
    }
}

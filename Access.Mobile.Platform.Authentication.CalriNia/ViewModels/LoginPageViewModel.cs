/*
 * Drives the sign-in page. LoginCommand runs LoginAsync, which turns itself off through
 * _canSignIn, calls the authentication service, may run a security setup, and then navigates to
 * the main page. Theme images and colours are looked up in the UI resource dictionary on every
 * read. The resume and connectivity messages raise change events so the view reads them again. A
 * hidden gesture counts rapid taps on SwitchEnvironmentCommand and switches the backend
 * environment on the seventh. The view learns of new values only through PropertyChanged.
 */
using System;
using System.ComponentModel;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows.Input;
using Access.Mobile.Platform.Abstractions.Interfaces;
using Access.Mobile.Platform.Abstractions.Messaging;
using Access.Mobile.Platform.Authentication.Abstractions.Enums;
using Access.Mobile.Platform.Authentication.Abstractions.Interfaces;
using Access.Mobile.Platform.Extensions.Async;
using Xamarin.Forms;

namespace Access.Mobile.Platform.Authentication.CalriNia.ViewModels
{
    public class LoginPageViewModel : INotifyPropertyChanged
    {
        private bool _isBusyIndicatorVisible;
        private bool _isNoNetworkVisible;
        private string _busyIndicatorMessage;
        /// <summary>
        /// Shared by LoginCommand's can-execute check and LoginButtonBackgroundColor. It starts
        /// true, so the button works before any sign-in attempt.
        /// </summary>
        private bool _canSignIn = true;
        private readonly IEnvironmentService _environmentService;
        private readonly IAuthenticationService _authenticationService;
        private readonly IAppCenterService _appCenterService;
        private readonly IUiService _uiService;
        private readonly INavigationService _navigationService;
        private readonly IConnectivityService _connectivityService;
        private readonly IPreferenceService _preferenceService;
        private readonly ISecurityService _securityService;
        private readonly IPlatformService _platformService;
        /// <summary>
        /// Time of the latest counted tap. Null means no tap run is in progress, so the next tap
        /// starts a new one.
        /// </summary>
        private DateTime? LastTap;
        /// <summary>
        /// Taps counted in the current run. A new run sets it to 1, and a completed switch sets it
        /// back to 0.
        /// </summary>
        private int TapCount;
        private const int TapsRequired = 7;
        /// <summary>
        /// Largest allowed gap between one tap and the next. It is measured from the previous tap,
        /// not the first, so seven taps spread over several seconds still count if every gap stays
        /// under a second.
        /// </summary>
        private const int ToleranceMilliseconds = 1000;

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Created in the constructor as an AsyncCommand. CanInitiateNewLogin casts it back to that
        /// type, so it must remain one.
        /// </summary>
        public IAsyncCommand LoginCommand { get; private set; }
        public ICommand SwitchEnvironmentCommand { get; private set; }

        public bool IsBusyIndicatorVisible
        {
            get { return _isBusyIndicatorVisible; }
            set
            {
                _isBusyIndicatorVisible = value;
                OnPropertyChanged("IsBusyIndicatorVisible");
            }
        }

        public bool IsNoNetworkVisible
        {
            get { return _isNoNetworkVisible; }
            set
            {
                _isNoNetworkVisible = value;
                OnPropertyChanged("IsNoNetworkVisible");
            }
        }

        public string BusyIndicatorMessage
        {
            get { return _busyIndicatorMessage; }
            set
            {
                _busyIndicatorMessage = value;
                OnPropertyChanged("BusyIndicatorMessage");
            }
        }

        /// <summary>
        /// A new ImageSource is built on every read, so raising this property after a resume gives
        /// the view a fresh instance.
        /// </summary>
        public ImageSource ProductLogoSource
        {
            get
            {
                var currentAssembly = typeof(LoginPageViewModel).GetTypeInfo().Assembly;
                // Each load opens its own stream, since the loader closes the one it reads.
                return ImageSource.FromStream(() =>
                {
                    return currentAssembly.GetManifestResourceStream("Access.Mobile.Platform.Authentication.CalriNia.Images.Logo.png");
                });
            }
        }

        public ImageSource NoNetworkSource
        {
            // The dictionary entry is a resource id string, not an image. It is looked up again on
            // every read.
            get { return ImageSource.FromResource(_uiService.GetResourceFromDictionary<string>("NoNetwork")); }
        }

        public Color LoginButtonBackgroundColor
        {
            get
            {
                // Read when the view fetches it. It is re-raised when sign-in is turned off or on,
                // and on the resume message.
                if (_canSignIn)
                {
                    return _uiService.GetResourceFromDictionary<Color>("PrimaryAccent");
                }
                else
                {
                    return _uiService.GetResourceFromDictionary<Color>("PrimaryAccentDisabled");
                }
            }
        }

        public Color LoginPageBackgroundColor
        {
            get { return _uiService.GetResourceFromDictionary<Color>("LoginPageBackgroundColor"); }
        }

        public Color FrameBackgroundColor
        {
            get { return _uiService.GetResourceFromDictionary<Color>("PrimaryBackgroundColor"); }
        }

        public LoginPageViewModel(
            IEnvironmentService environmentService,
            IAuthenticationService authenticationService,
            IAppCenterService appCenterService,
            IUiService uiService,
            INavigationService navigationService,
            IMessagingService messagingService,
            IConnectivityService connectivityService,
            IPreferenceService preferenceService,
            ISecurityService securityService,
            IPlatformService platformService)
        {
            _environmentService = environmentService;
            _authenticationService = authenticationService;
            _appCenterService = appCenterService;
            _uiService = uiService;
            _navigationService = navigationService;
            _connectivityService = connectivityService;
            _preferenceService = preferenceService;
            _securityService = securityService;
            _platformService = platformService;

            // Can-execute reads _canSignIn live, but the view only asks again when
            // CanInitiateNewLogin raises CanExecuteChanged.
            LoginCommand = new AsyncCommand(LoginAsync, () => _canSignIn);
            SwitchEnvironmentCommand = new Command(HandleSwitchEnvironmentTaps);

            // Sets the banner once at construction. Later changes arrive only through the
            // ConnectivityChangedMessage subscription below.
            IsNoNetworkVisible = !_connectivityService.HasInternetConnection();

            // The messaging service is not stored in a field. It is used only for these two
            // subscriptions, with this instance as the subscriber.
            messagingService.Subscribe<ResumeApplicationMessage>(
                this,
                (sender, data) =>
                {
                    // These getters have no backing fields. Raising their names is the only way
                    // the view reads the resource dictionary again after a resume.
                    OnPropertyChanged("ProductLogoSource");
                    OnPropertyChanged("NoNetworkSource");
                    OnPropertyChanged("LoginButtonBackgroundColor");
                    OnPropertyChanged("LoginPageBackgroundColor");
                    OnPropertyChanged("FrameBackgroundColor");
                });

            messagingService.Subscribe<ConnectivityChangedMessage>(this, (sender, data) =>
            {
                HandleConnectionChanged();
            });
        }

        /// <summary>
        /// Ignores the message payload and asks the connectivity service for the current state.
        /// </summary>
        public void HandleConnectionChanged()
        {
            IsNoNetworkVisible = !_connectivityService.HasInternetConnection();
        }

        protected virtual void OnPropertyChanged(string propertyName)
        {
            // Skips raising the event when nothing has subscribed, for example when values are set
            // before a view has attached.
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// Outcome by result: Canceled and InternetUnavailable end without a message, and
        /// CriticalError shows an alert. Otherwise an optional security setup may end the flow.
        /// Only success at every step reaches NavigateToMainPage.
        /// </summary>
        private async Task LoginAsync()
        {
            try
            {
                // The command is turned off first, so a second tap while authentication is awaited
                // cannot start another attempt through it.
                CanInitiateNewLogin(false);
                BusyIndicatorMessage = "Getting things ready...";
                IsBusyIndicatorVisible = true;
                var result = await _authenticationService.AuthenticateAsync();
                // Canceled and InternetUnavailable return without an alert. The finally block still clears the
                // busy indicator.
                if (result == LoginResult.Canceled || result == LoginResult.InternetUnavailable)
                {
                    CanInitiateNewLogin(true);
                    return;
                }

                if (result == LoginResult.CriticalError)
                {
                    await _uiService.DisplayAlertAsync("Sign in issue", "We had problems signing you in. Please try again", "OK");
                    CanInitiateNewLogin(true);
                    return;
                }

                // Security setup runs only when the app setting enables it and the stored
                // PIN-setup flag is false. A missing flag counts as false, so the first sign-in on
                // a device goes through setup.
                if (_platformService.AppSpecificSettings_EnableSecuritySignIn && !_preferenceService.Get(_platformService.PreferenceServiceKeys_SuccessfullySetupPIN, false))
                {
                    var securityResult = await _securityService.SetupAsync();
                    // If setup is not authenticated, the user stays on this page and no navigation
                    // happens.
                    if (!securityResult.Authenticated)
                    {
                        CanInitiateNewLogin(true);
                        return;
                    }
                }

                // Reached only after authentication succeeded and any required security setup
                // authenticated.
                await _navigationService.NavigateToMainPage();
            }
            catch (Exception ex)
            {
                // Any thrown exception shows the same alert as LoginResult.CriticalError and is also
                // reported through TrackError.
                await _uiService.DisplayAlertAsync("Sign in issue", "We had problems signing you in. Please try again", "OK");
                _appCenterService.TrackError(ex);
            }
            finally
            {
                IsBusyIndicatorVisible = false;
                CanInitiateNewLogin(true);
            }
        }

        /// <summary>
        /// The command's enabled state and the button colour both read _canSignIn. Each change
        /// therefore raises CanExecuteChanged and the colour property together, keeping the two in
        /// step.
        /// </summary>
        private void CanInitiateNewLogin(bool value)
        {
            _canSignIn = value;
            ((AsyncCommand)LoginCommand).RaiseCanExecuteChanged();
            OnPropertyChanged("LoginButtonBackgroundColor");
        }

        /// <summary>
        /// The alerts are started without being awaited, so this method returns before the user
        /// closes them. Both messages name the environment that is current after the call.
        /// </summary>
        private void SwitchEnvironment()
        {
            if (_environmentService.SwitchEnvironment())
            {
                _uiService.DisplayAlertAsync("New environment selected", "Selected environment " + _environmentService.CurrentEnvironment.Name, "OK");
            }
            else
            {
                _uiService.DisplayAlertAsync("Issue switching environment", "Not possible to switch environment at the moment. The current environment is " + _environmentService.CurrentEnvironment.Name, "OK");
            }
        }

        /// <summary>
        /// Example: taps at 0, 400, 800, 1200, 1600 and 2000 ms bring TapCount to 6. A seventh tap
        /// at 2400 ms passes the TapsRequired - 1 check, switches the environment and resets. A
        /// pause of 1000 ms or more at any point restarts the count at 1.
        /// </summary>
        private void HandleSwitchEnvironmentTaps()
        {
            // A first tap, or a tap after a gap of at least ToleranceMilliseconds, starts a new
            // run and counts as one.
            if (!LastTap.HasValue || (DateTime.Now - LastTap.Value).TotalMilliseconds >= ToleranceMilliseconds)
            {
                TapCount = 1;
                LastTap = DateTime.Now;
                return;
            }

            if (TapCount != TapsRequired - 1)
            {
                TapCount++;
                LastTap = DateTime.Now;
                return;
            }

            // After the switch, LastTap is cleared, so the next tap starts a fresh run instead of
            // counting toward another switch.
            SwitchEnvironment();
            TapCount = 0;
            LastTap = null;
        }
    }
}

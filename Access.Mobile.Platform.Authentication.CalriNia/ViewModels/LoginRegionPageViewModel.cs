/*
 * Drives the sign-in page that has a region choice. It uses the same login flow as the plain page
 * and adds two region tiles, UK and ANZ. Each tile's tick image and colours show which region is
 * stored in preferences. Choosing a tile asks the environment service to switch region, then
 * redraws both tiles from the stored preference rather than from the tile chosen. The resume
 * message raises the resource-based properties and redraws the tiles, and a connectivity message
 * refreshes the no-network banner. Seven rapid taps on SwitchEnvironmentCommand switch the backend
 * environment.
 */
using System;
using System.ComponentModel;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows.Input;
using Access.Mobile.Platform.Abstractions.Enums;
using Access.Mobile.Platform.Abstractions.Interfaces;
using Access.Mobile.Platform.Abstractions.Messaging;
using Access.Mobile.Platform.Authentication.Abstractions.Enums;
using Access.Mobile.Platform.Authentication.Abstractions.Interfaces;
using Access.Mobile.Platform.Extensions.Async;
using Xamarin.Forms;
using Region = Access.Mobile.Platform.Abstractions.Enums.Region;

namespace Access.Mobile.Platform.Authentication.CalriNia.ViewModels
{
    public class LoginRegionPageViewModel : INotifyPropertyChanged
    {
        private bool _isBusyIndicatorVisible;
        private bool _isNoNetworkVisible;
        private string _busyIndicatorMessage;
        /// <summary>
        /// Read by the LoginCommand can-execute check and by LoginButtonBackgroundColor. It starts
        /// true, so sign-in is possible straight away.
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
        /// Time of the last counted environment tap. Null means no run is in progress.
        /// </summary>
        private DateTime? LastTap;
        /// <summary>
        /// Position of the current tap within a run. A new run sets it to 1, and a completed switch
        /// sets it to 0.
        /// </summary>
        private int TapCount;
        private const int TapsRequired = 7;
        /// <summary>
        /// Gap allowed between two consecutive taps, not the length of the whole run.
        /// </summary>
        private const int ToleranceMilliseconds = 1000;

        /// <summary>
        /// These six tile fields are written only by UpdateUI, through their property setters so
        /// that each write raises PropertyChanged.
        /// </summary>
        private ImageSource _UKSelectedSource;
        private ImageSource _ANZSelectedSource;
        private Color _UKBorderColor;
        private Color _UKBackgroundColor;
        private Color _ANZBorderColor;
        private Color _ANZBackgroundColor;

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Created in the constructor as an AsyncCommand. CanInitiateNewLogin depends on that when
        /// it casts.
        /// </summary>
        public IAsyncCommand LoginCommand { get; private set; }
        public ICommand SwitchEnvironmentCommand { get; private set; }
        public ICommand SelectUKCommand { get; private set; }
        public ICommand SelectANZCommand { get; private set; }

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

        public ImageSource ProductLogoSource
        {
            get
            {
                // this.GetType() gives the runtime type, so a derived class in another assembly
                // would look up these resource names in its own assembly. A new ImageSource is
                // built on every read.
                return ImageSource.FromResource("Access.Mobile.Platform.Authentication.CalriNia.Images.ConnectedWorld.png", this.GetType().GetTypeInfo().Assembly);
            }
        }

        public ImageSource FlagUKSource
        {
            get
            {
                return ImageSource.FromResource("Access.Mobile.Platform.Authentication.CalriNia.Images.FlagUK.png", this.GetType().GetTypeInfo().Assembly);
            }
        }

        public ImageSource FlagNewZealandSource
        {
            get
            {
                return ImageSource.FromResource("Access.Mobile.Platform.Authentication.CalriNia.Images.FlagNewZealand.png", this.GetType().GetTypeInfo().Assembly);
            }
        }

        public ImageSource FlagAustraliaSource
        {
            get
            {
                return ImageSource.FromResource("Access.Mobile.Platform.Authentication.CalriNia.Images.FlagAustralia.png", this.GetType().GetTypeInfo().Assembly);
            }
        }

        public ImageSource NoNetworkSource
        {
            // The dictionary holds the resource id as a string, read again on each get so a resume
            // can pick up a changed entry.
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

        /// <summary>
        /// Null removes the tick from the unselected tile. UpdateUI sets exactly one of the two
        /// tick sources on each call.
        /// </summary>
        public ImageSource UKSelectedSource
        {
            get { return _UKSelectedSource; }
            set
            {
                _UKSelectedSource = value;
                OnPropertyChanged("UKSelectedSource");
            }
        }

        public ImageSource ANZSelectedSource
        {
            get { return _ANZSelectedSource; }
            set
            {
                _ANZSelectedSource = value;
                OnPropertyChanged("ANZSelectedSource");
            }
        }

        public Color UKBorderColor
        {
            get { return _UKBorderColor; }
            set
            {
                _UKBorderColor = value;
                OnPropertyChanged("UKBorderColor");
            }
        }

        public Color UKBackgroundColor
        {
            get { return _UKBackgroundColor; }
            set
            {
                _UKBackgroundColor = value;
                OnPropertyChanged("UKBackgroundColor");
            }
        }

        public Color ANZBorderColor
        {
            get { return _ANZBorderColor; }
            set
            {
                _ANZBorderColor = value;
                OnPropertyChanged("ANZBorderColor");
            }
        }

        public Color ANZBackgroundColor
        {
            get { return _ANZBackgroundColor; }
            set
            {
                _ANZBackgroundColor = value;
                OnPropertyChanged("ANZBackgroundColor");
            }
        }

        public LoginRegionPageViewModel(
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

            // Can-execute reads _canSignIn when the view asks, and the view asks again only when
            // CanExecuteChanged is raised.
            LoginCommand = new AsyncCommand(LoginAsync, () => _canSignIn);
            SwitchEnvironmentCommand = new Command(HandleSwitchEnvironmentTaps);
            SelectUKCommand = new Command(HandleSelectUK);
            SelectANZCommand = new Command(HandleSelectANZ);

            // Sets the banner at construction. Later updates come from the
            // ConnectivityChangedMessage subscription.
            IsNoNetworkVisible = !_connectivityService.HasInternetConnection();

            // Runs before any view binds, so both tiles already have colours and one tick when the
            // page first reads them.
            UpdateUI();

            // The messaging service is used only for these subscriptions and is not kept, with
            // this instance as the subscriber.
            messagingService.Subscribe<ResumeApplicationMessage>(
                this,
                (sender, data) =>
                {
                    // These properties have no backing fields. Raising their names makes the view
                    // read the resource dictionary again.
                    OnPropertyChanged("ProductLogoSource");
                    OnPropertyChanged("NoNetworkSource");
                    OnPropertyChanged("LoginButtonBackgroundColor");
                    OnPropertyChanged("LoginPageBackgroundColor");
                    OnPropertyChanged("FrameBackgroundColor");
                    // The tile colours are stored in fields, so raising events alone would not
                    // refresh them. UpdateUI fetches them from the dictionary again and re-reads
                    // the stored region.
                    UpdateUI();
                });

            messagingService.Subscribe<ConnectivityChangedMessage>(this, (sender, data) =>
            {
                // Asks the connectivity service for the current state rather than reading the
                // message data.
                IsNoNetworkVisible = !_connectivityService.HasInternetConnection();
            });
        }

        protected virtual void OnPropertyChanged(string propertyName)
        {
            // Does nothing when no handler has subscribed, such as for values set before the view
            // attaches.
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// Outcome by result: Canceled and InternetUnavailable end quietly, and CriticalError
        /// alerts. Otherwise an optional security setup may stop the flow, and only success at
        /// every step navigates.
        /// </summary>
        private async Task LoginAsync()
        {
            try
            {
                // Turning the command off before the await stops a repeated tap from starting a
                // second authentication.
                CanInitiateNewLogin(false);
                BusyIndicatorMessage = "Getting things ready...";
                IsBusyIndicatorVisible = true;
                var result = await _authenticationService.AuthenticateAsync();
                // Canceled and InternetUnavailable leave quietly with no alert. The finally block still resets
                // the busy state.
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

                // Setup is needed only when the app setting is on and the PIN-setup flag is not
                // yet true. A missing flag reads as false, so the first sign-in triggers setup.
                if (_platformService.AppSpecificSettings_EnableSecuritySignIn && !_preferenceService.Get(_platformService.PreferenceServiceKeys_SuccessfullySetupPIN, false))
                {
                    var securityResult = await _securityService.SetupAsync();
                    // An unauthenticated setup result leaves the user on this page.
                    if (!securityResult.Authenticated)
                    {
                        CanInitiateNewLogin(true);
                        return;
                    }
                }

                // Reached only when authentication succeeded and any required security setup
                // authenticated.
                await _navigationService.NavigateToMainPage();
            }
            catch (Exception ex)
            {
                // Any exception gets the same alert as LoginResult.CriticalError and is then reported
                // through TrackError.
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
        /// Both the command's can-execute and the button colour read _canSignIn. Raising both here
        /// keeps the enabled state and the colour matched.
        /// </summary>
        private void CanInitiateNewLogin(bool value)
        {
            _canSignIn = value;
            ((AsyncCommand)LoginCommand).RaiseCanExecuteChanged();
            OnPropertyChanged("LoginButtonBackgroundColor");
        }

        /// <summary>
        /// The alerts are not awaited, so control returns at once. The text names the environment
        /// that is current after the attempt, whether or not the switch worked.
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
        /// UpdateUI redraws from the stored preference, not from the UK choice. The tiles show
        /// whatever region the preference holds after SwitchRegion returns.
        /// </summary>
        private void HandleSelectUK()
        {
            _environmentService.SwitchRegion(Region.UnitedKingdom);
            UpdateUI();
        }

        /// <summary>
        /// Mirrors HandleSelectUK for AustraliaAndNewZealand. UpdateUI reads the preference again
        /// rather than assuming the switch took effect.
        /// </summary>
        private void HandleSelectANZ()
        {
            _environmentService.SwitchRegion(Region.AustraliaAndNewZealand);
            UpdateUI();
        }

        /// <summary>
        /// Sets all six tile properties on every call: one tile gets the tick and the selected
        /// colours, and the other gets no tick and the unselected colours.
        /// </summary>
        private void UpdateUI()
        {
            // Only a stored value equal to (int)Region.AustraliaAndNewZealand selects ANZ. With no
            // stored value the default is UnitedKingdom, and any other integer also falls to the
            // UK branch.
            if (_preferenceService.Get(_platformService.PreferenceServiceKeys_CurrentRegion, (int)Region.UnitedKingdom) == (int)Region.AustraliaAndNewZealand)
            {
                UKSelectedSource = null;
                UKBackgroundColor = _uiService.GetResourceFromDictionary<Color>("CountryNotSelectedBackground");
                UKBorderColor = _uiService.GetResourceFromDictionary<Color>("CountryNotSelectedBorder");
                // The dictionary entry "Tick" is a resource id string, passed to FromResource to
                // build the tick image.
                ANZSelectedSource = ImageSource.FromResource(_uiService.GetResourceFromDictionary<string>("Tick"));
                ANZBackgroundColor = _uiService.GetResourceFromDictionary<Color>("CountrySelectedBackground");
                ANZBorderColor = _uiService.GetResourceFromDictionary<Color>("CountrySelectedBorder");
            }
            else
            {
                UKSelectedSource = ImageSource.FromResource(_uiService.GetResourceFromDictionary<string>("Tick"));
                UKBackgroundColor = _uiService.GetResourceFromDictionary<Color>("CountrySelectedBackground");
                UKBorderColor = _uiService.GetResourceFromDictionary<Color>("CountrySelectedBorder");
                ANZSelectedSource = null;
                ANZBackgroundColor = _uiService.GetResourceFromDictionary<Color>("CountryNotSelectedBackground");
                ANZBorderColor = _uiService.GetResourceFromDictionary<Color>("CountryNotSelectedBorder");
            }
        }

        /// <summary>
        /// Example: six taps 300 ms apart bring TapCount to 6. A seventh tap within 1000 ms of the
        /// sixth switches the environment and resets the run.
        /// </summary>
        private void HandleSwitchEnvironmentTaps()
        {
            // A first tap, or a tap arriving ToleranceMilliseconds or more after the last one,
            // starts a new run at one.
            if (!LastTap.HasValue || (DateTime.Now - LastTap.Value).TotalMilliseconds >= ToleranceMilliseconds)
            {
                TapCount = 1;
                LastTap = DateTime.Now;
                return;
            }

            // Counts every tap before the seventh. Once TapCount reaches TapsRequired - 1, the
            // next quick tap falls through to the switch.
            if (TapCount != TapsRequired - 1)
            {
                TapCount++;
                LastTap = DateTime.Now;
                return;
            }

            // Clearing LastTap after the switch means the next tap starts a new run rather than
            // continuing this one.
            SwitchEnvironment();
            TapCount = 0;
            LastTap = null;
        }
    }
}

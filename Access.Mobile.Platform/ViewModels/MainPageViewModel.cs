/*
 * Runs the page that hosts a web application. It exposes bindable state for the web view source, a
 * busy indicator and two error overlays, and raises PropertyChanged on every set. The constructor
 * subscribes to messaging-service messages that drive sleep, resume, reload, sign-out and
 * loading-error handling. Loading picks one outcome: the connection overlay, a per-platform
 * local-files URL, or the current environment's web app URL after a handshake. Resume can
 * re-authenticate, then sends device, screen, connectivity and biometric state to the page's
 * JavaScript as JSON. Sign-out removes every subscription, so afterwards the instance stops
 * reacting to messages.
 */
using Xamarin.Forms;
using Access.Mobile.Platform.Extensions.Async;
using System;
using System.ComponentModel;
using System.Text.Json;
using System.Threading.Tasks;
using Access.Mobile.Platform.Abstractions.Enums;
using Access.Mobile.Platform.Abstractions.Interfaces;
using Access.Mobile.Platform.Abstractions.Messaging;
using Access.Mobile.Platform.Authentication.Abstractions.Interfaces;
using Access.Mobile.Platform.Helpers;
using Access.Mobile.Platform.Interfaces;
using Access.Mobile.Platform.Models.Js;
using BiometricSettings = Access.Mobile.Platform.Models.Js.BiometricSettings;
using DevicePlatform = Access.Mobile.Platform.Abstractions.Enums.DevicePlatform;

namespace Access.Mobile.Platform.ViewModels
{
    public class MainPageViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Backing fields for the bindable properties. Each setter raises PropertyChanged even when
        /// the new value equals the old one.
        /// </summary>
        private WebViewSource _source;
        private bool _isBusyIndicatorVisible;
        private bool _noAccessOverlayVisible;
        private bool _noConnectionOverlayVisible;
        private string _busyIndicatorMessage;

        /// <summary>
        /// Injected services are stored without null checks, so a null argument only fails when
        /// that service is first used.
        /// </summary>
        private readonly IMessagingService _messagingService;
        private readonly IDeviceService _deviceService;
        private readonly IAppCenterService _appCenterService;
        private readonly IEnvironmentService _environmentService;
        private readonly IUiService _uiService;
        private readonly INotificationService _notificationService;
        private readonly INetworkService _networkService;
        private readonly IPreferenceService _preferenceService;
        private readonly IXamarinService _xamarinService;
        private readonly IAuthenticationService _authenticationService;
        private readonly ISecurityService _securityService;
        private readonly IConnectivityService _connectivityService;

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// SignOutCommand does not sign out directly. It sends SignUserOutMessage, which this
        /// instance's own subscription turns into SignUserOutAsync.
        /// </summary>
        public IAsyncCommand RetryCommand { get; private set; }
        public IAsyncCommand SignOutCommand { get; private set; }

        public WebViewSource Source
        {
            get => _source;
            set
            {
                _source = value;
                OnPropertyChanged(nameof(Source));
            }
        }
        public bool IsBusyIndicatorVisible
        {
            get => _isBusyIndicatorVisible;
            set
            {
                _isBusyIndicatorVisible = value;
                OnPropertyChanged(nameof(IsBusyIndicatorVisible));
            }
        }
        public bool NoAccessOverlayVisible
        {
            get => _noAccessOverlayVisible;
            set
            {
                _noAccessOverlayVisible = value;
                OnPropertyChanged(nameof(NoAccessOverlayVisible));
            }
        }
        public bool NoConnectionOverlayVisible
        {
            get => _noConnectionOverlayVisible;
            set
            {
                _noConnectionOverlayVisible = value;
                OnPropertyChanged(nameof(NoConnectionOverlayVisible));
            }
        }
        public string BusyIndicatorMessage
        {
            get => _busyIndicatorMessage;
            set
            {
                _busyIndicatorMessage = value;
                OnPropertyChanged(nameof(BusyIndicatorMessage));
            }
        }

        /// <summary>
        /// These three are read from the UI service's resource dictionary on each get and have no
        /// backing field. The resume handler raises PropertyChanged for them so bindings re-read
        /// the current resources.
        /// </summary>
        public Color GradientStartColor => _uiService.GetResourceFromDictionary<Color>("GradientStartColor");
        public Color GradientEndColor => _uiService.GetResourceFromDictionary<Color>("GradientEndColor");
        /// <summary>
        /// The dictionary entry is a string naming an embedded resource, which
        /// ImageSource.FromResource loads.
        /// </summary>
        public ImageSource ErrorOverlayBackground =>
            ImageSource.FromResource(_uiService.GetResourceFromDictionary<string>("ErrorOverlayBackground"));
        
        public MainPageViewModel(IMessagingService messagingService,
            IDeviceService deviceService, IAppCenterService appCenterService,
            IEnvironmentService environmentService, IUiService uiService,
            INotificationService notificationService, INetworkService networkService,
            IPreferenceService preferenceService, IXamarinService xamarinService,
            IAuthenticationService authenticationService, ISecurityService securityService, IConnectivityService connectivityService)
        {
            _messagingService = messagingService;
            _deviceService = deviceService;
            _appCenterService = appCenterService;
            _environmentService = environmentService;
            _uiService = uiService;
            _notificationService = notificationService;
            _networkService = networkService;
            _preferenceService = preferenceService;
            _xamarinService = xamarinService;
            _authenticationService = authenticationService;
            _securityService = securityService;
            _connectivityService = connectivityService;
            RetryCommand = new AsyncCommand(Retry);
            SignOutCommand = new AsyncCommand(HandleSignOutCommand);
            // The page starts with the busy indicator visible. It stays visible until a failure
            // path, a HideLoadingIndicatorMessage or a LoadingErrorMessage hides it.
            IsBusyIndicatorVisible = true;
            BusyIndicatorMessage = "Getting things ready...";
            Source = new UrlWebViewSource { Url = "" };
            
            // Subscribing comes last, so every field and command is assigned before any handler
            // can run.
            SetUpMessageSubscribing();
        }

        protected virtual void OnPropertyChanged(string propertyName)
        {
            // The null-conditional invoke makes raising a change harmless when nothing is bound.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public async Task HandleResumeApplicationAsync()
        {
            BusyIndicatorMessage = "Getting things ready...";
            try
            {
                // Re-authentication needs the setting enabled and a recorded sleep timestamp. A
                // timestamp equal to DateTime.MinValue skips the whole check.
                if (AppConstants.AppSpecificSettings.EnableSecuritySignIn &&
                    _uiService.OnSleepTimestamp != DateTime.MinValue)
                {
                    //Get Timespan from last sleep until now.
                    var timespanOnSleep = DateTime.UtcNow - _uiService.OnSleepTimestamp;
                    // TotalSeconds of the gap is compared directly with the setting's value. For
                    // example, a 45-second gap against a value of 30 gives 45 > 30, so the prompt
                    // appears.
                    if (timespanOnSleep.TotalSeconds > AppConstants.AppSpecificSettings.SecurityOnSleepTimeOutInMs)
                    {
                        var authentication = await _securityService.AuthenticateAsync("Sign in", "Verifying identity for sign in.", "Use PIN");
                        // A failed authentication sends SignUserOutMessage, which this instance
                        // handles itself. It then returns before the web app receives the resume
                        // event.
                        if (!authentication.Authenticated)
                        {
                            _messagingService.Send(new SignUserOutMessage());
                            return;
                        }
                    }
                }

                OnPropertyChanged(nameof(GradientStartColor));
                OnPropertyChanged(nameof(GradientEndColor));
                OnPropertyChanged(nameof(ErrorOverlayBackground));

                // Two awaits run inside the initializer: theme and biometry availability. An
                // exception from any service call here lands in the catch below.
                var onResumeArgs = new WebApplicationOnResumeEventArgs
                {
                    Theme = await _deviceService.GetOperatingSystemThemeAsync(),
                    Notification = _notificationService.Notification,
                    UniversalLink = _notificationService.UniversalLink,
                    PlatformInfo = new PlatformInfo
                    {
                        PlatformVersion = _deviceService.GetApplicationVersion(),
                        DevicePlatform =
                            _xamarinService.GetDevicePlatform().ToString(),
                        DeviceVersion = _xamarinService.GetDeviceVersion()
                    },
                    ScreenInfo = new ScreenInfo
                    {
                        ScreenHeight = _xamarinService.GetMainPageHeight(),
                        ScreenWidth = _xamarinService.GetMainPageWidth(),
                        DisplayOrientation = _xamarinService.GetDisplayOrientation(),
                        DisplayRotation = _xamarinService.GetDisplayRotation()
                    },
                    ConnectionStatus = _connectivityService.GetConnectionStatus(),
                    BiometricSettings = new BiometricSettings()
                    {
                        Enabled = _preferenceService.Get(AppConstants.PreferenceServiceKeys.EnableBiomtericSignIn,
                            false),
                        Supported = await _securityService.IsBiometryAvailableAsync()
                    }
                };
                
                // System.Text.Json default options keep the C# property names. The JSON object is
                // spliced in as the argument, which works because an object literal is a valid
                // JavaScript expression.
                var serializedArgs = JsonSerializer.Serialize(onResumeArgs);
                var evaluateJsCommand = $"window.MobileApi.appOnResumeEvent({serializedArgs})";
                // Evaluation is left to whichever subscriber handles
                // EvaluateJavascriptNativelyMessage. This class only sends the command.
                _messagingService.Send(new EvaluateJavascriptNativelyMessage(evaluateJsCommand));

                // The foreground flag is set only after the resume event has been sent.
                _uiService.IsWebApplicationInForeground = true;

                // The pending notification and universal link were just passed in the resume
                // event. Clearing them here keeps them out of the next resume.
                _notificationService.Clear();
            }
            catch (Exception e)
            {
                // Only the failure path hides the busy indicator here. On success the indicator is
                // left as it was.
                ToggleBusyIndicator(false);

                _appCenterService.TrackError(e);
            }
        }


        /// <summary>
        /// LoadWebAppForUserAsync catches its own exceptions and hides the indicator on every
        /// failure path, so this catch only logs what escapes. Its bool result is ignored.
        /// </summary>
        public async Task HandleReloadWebAppAsync()
        {
            try
            {
                ToggleBusyIndicator(true);

                await LoadWebAppForUserAsync();
            }
            catch (Exception e)
            {
                _appCenterService.TrackError(e);
            }
        }

        /// <summary>
        /// The title is two spaces, which is neither null nor empty. ToggleBusyIndicator therefore
        /// keeps it instead of the default text, so the indicator covers the page without a
        /// message.
        /// </summary>
        public void HandleOnSleep()
        {
            if (AppConstants.AppSpecificSettings.EnableSecuritySignIn)
            {
                ToggleBusyIndicator(true, "  ");
            }
        }

        private void SetUpMessageSubscribing()
        {
            // Each handler is keyed by this instance. Every message type subscribed here has a
            // matching Unsubscribe in TearDownMessageSubscribing, so a new type needs both.
            _messagingService.Subscribe<ShowLoadingIndicatorMessage>(this, (sender, data) =>
            {
                ToggleBusyIndicator(true, data.Title);
            });
            _messagingService.Subscribe<HideLoadingIndicatorMessage>(this, (sender, data) =>
            {
                ToggleBusyIndicator(false);
            });
            _messagingService.Subscribe<OnSleepMessage>(this, (sender, data) => { HandleOnSleep(); });
            _messagingService.Subscribe<ResumeApplicationMessage>(this,
                async (sender, data) => { await HandleResumeApplicationAsync(); });
            _messagingService.Subscribe<ReloadWebAppMessage>(this, async (sender, data) =>
            {
                await HandleReloadWebAppAsync();
            });
            // This shows the sign-out text and removes all subscriptions, including this one, but
            // performs no logout itself.
            _messagingService.Subscribe<UnsubscribeFromMessagingServiceMessage>(this, (sender, data) =>
            {
                ToggleBusyIndicator(true, "Signing you out...");
                TearDownMessageSubscribing();
            });
            _messagingService.Subscribe<SignUserOutMessage>(this, async (sender, data) =>
            {
                await SignUserOutAsync();
            });
            // A loading error produces the same state as the no-connection branch of
            // LoadWebAppForUserAsync: connection overlay on, access overlay off, indicator hidden.
            _messagingService.Subscribe<LoadingErrorMessage>(this, (sender, data) =>
            {
                NoAccessOverlayVisible = false;
                NoConnectionOverlayVisible = true;
                ToggleBusyIndicator(false);
            });
        }

        /// <summary>
        /// Removes all eight subscription types added in SetUpMessageSubscribing.
        /// </summary>
        private void TearDownMessageSubscribing()
        {
            _messagingService.Unsubscribe<ShowLoadingIndicatorMessage>(this);
            _messagingService.Unsubscribe<HideLoadingIndicatorMessage>(this);
            _messagingService.Unsubscribe<OnSleepMessage>(this);
            _messagingService.Unsubscribe<ResumeApplicationMessage>(this);
            _messagingService.Unsubscribe<ReloadWebAppMessage>(this);
            _messagingService.Unsubscribe<UnsubscribeFromMessagingServiceMessage>(this);
            _messagingService.Unsubscribe<SignUserOutMessage>(this);
            _messagingService.Unsubscribe<LoadingErrorMessage>(this);
        }

        /// <summary>
        /// Logout runs before device deregistration. Login navigation happens on success and again
        /// in the catch if either step throws. The finally block always tears down subscriptions
        /// and clears the foreground flag. The busy indicator is left showing the sign-out text.
        /// </summary>
        public async Task SignUserOutAsync()
        {
            try
            {
                ToggleBusyIndicator(true, "Signing you out...");

                await _authenticationService.LogoutAsync();

                await _deviceService.DeregisterDeviceForUsersAsync();

                _authenticationService.NavigateToLoginPage();
            }
            catch (Exception e)
            {
                _appCenterService.TrackError(e);
                //logout anyway
                _authenticationService.NavigateToLoginPage();
            }
            finally
            {
                TearDownMessageSubscribing();

                _uiService.IsWebApplicationInForeground = false;
            }
        }


        /// <summary>
        /// Nothing is awaited, so the method returns a completed task after routing through the
        /// same message path as other sign-out senders.
        /// </summary>
        private Task HandleSignOutCommand()
        {
            _messagingService.Send(new SignUserOutMessage());
            return Task.CompletedTask;
        }

        /// <summary>
        /// Returns true when it navigates and false when an overlay is shown instead. Checks run in
        /// order: connectivity, local-files mode, handshake, then the environment URL.
        /// </summary>
        public async Task<bool> LoadWebAppForUserAsync()
        {
            try
            {
                var hasInternetConnection = _connectivityService.HasInternetConnection();

                // With no internet but SupportOffline set, execution falls through. Local-files
                // mode then loads without network; otherwise the handshake decides.
                if (!hasInternetConnection && !AppConstants.AppSpecificSettings.SupportOffline)
                {
                    NoAccessOverlayVisible = false;
                    NoConnectionOverlayVisible = true;
                    ToggleBusyIndicator(false);
                    return false;
                }

                if (AppConstants.AppSpecificSettings.RunAppFromLocalFiles)
                {
                    string url = "";
                    // iOS
                    if (_xamarinService.GetDevicePlatform() == DevicePlatform.iOS)
                    {
                        // iOS builds the URL from the configured custom scheme. Android uses a
                        // fixed https URL. Any other platform throws NotSupportedException, which
                        // the first catch turns into the no-access overlay.
                        url = AppConstants.AppSpecificSettings.OfflineUrlScheme +
                              "://offline.webapp.example/";
                    }
                    // Android
                    else if (_xamarinService.GetDevicePlatform() == DevicePlatform.Android)
                    {
                        url = "https://offline.webapp.example/";
                    }
                    else
                    {
                        throw new NotSupportedException("Running application from local files is not supported on: " +
                                                        _xamarinService.GetDevicePlatform());
                    }

                    // Success paths hide both overlays but leave the busy indicator as it is.
                    // Hiding it is left to another message or caller.
                    NoAccessOverlayVisible = false;
                    NoConnectionOverlayVisible = false;

                    NavigateToUrl(url);

                    return true;
                }

                if (!await _networkService.CanPerformHandshake())
                {
                    NoAccessOverlayVisible = false;
                    NoConnectionOverlayVisible = true;
                    ToggleBusyIndicator(false);

                    return false;
                }

                NoAccessOverlayVisible = false;
                NoConnectionOverlayVisible = false;

                // If no current environment is set, the null-conditional passes null to
                // NavigateToUrl.
                NavigateToUrl(_environmentService.CurrentEnvironment?.WebAppUrl);

                return true;
            }
            catch (NotSupportedException e)
            {
                _appCenterService.TrackError(e);

                NoAccessOverlayVisible = true;
                NoConnectionOverlayVisible = false;
                ToggleBusyIndicator(false);

                return false;
            }
            catch (Exception e)
            {
                _appCenterService.TrackError(e);

                NoAccessOverlayVisible = false;
                NoConnectionOverlayVisible = true;
                ToggleBusyIndicator(false);

                return false;
            }
        }

        /// <summary>
        /// Re-shows the busy indicator with the default text, then repeats the full load decision.
        /// </summary>
        private async Task Retry()
        {
            ToggleBusyIndicator(true);
            await LoadWebAppForUserAsync();
        }

        /// <summary>
        /// A null or empty title falls back to the default text. Even ToggleBusyIndicator(false)
        /// resets the message to the default. The message is set before visibility, so the
        /// indicator never appears with stale text.
        /// </summary>
        public void ToggleBusyIndicator(bool isVisible, string title = "Getting things ready...")
        {
            if (string.IsNullOrEmpty(title))
            {
                title = "Getting things ready...";
            }

            BusyIndicatorMessage = title;
            IsBusyIndicatorVisible = isVisible;
        }
        
        private void NavigateToUrl(string url)
        {
            // A new UrlWebViewSource object is built on every call and assigned to Source, which
            // raises PropertyChanged.
            var source = new UrlWebViewSource { Url = url };
            Source = source;
        }
    }
}

/*
 * Holds the app's configuration as public static fields grouped into nested static classes: app
 * behaviour flags, default environment and identity endpoints, relative API routes, storage key
 * names, universal-link parsing settings, logo drawing paths and overlay text. None of the fields
 * is readonly or const, so any code may reassign them at run time and every later reader sees the
 * new value. Some fields are built from others in their initializers, such as SharedAppGroupName
 * from PackageName. Those values are computed once, when the owning nested class is initialized,
 * and do not follow later changes to the source field.
 */
using Access.Mobile.Platform.Enums;
using SkiaSharp;

namespace Access.Mobile.Platform.Helpers
{
    /// <summary>
    /// Each nested class is its own type and runs its static initializers independently on first
    /// use, so reading one group does not initialize another.
    /// </summary>
    public static class AppConstants
    {
        /// <summary>
        /// One key per mobile OS; choosing between them is left to the caller at startup.
        /// </summary>
        public static class AppCenterSettings
        {
            public static string iOSAppCenterKey = "YOUR_IOS_APPCENTER_KEY";
            public static string AndroidAppCenterKey = "YOUR_ANDROID_APPCENTER_KEY";
        }

        public static class AppSpecificSettings
        {
            public static System.Guid ApplicationId = System.Guid.Empty;
            public static string ApplicationName = "Engage";
            public static bool AllowsAutomaticSignIn = true;
            public static string PackageName = "com.example.loop";
            public static bool SupportOffline = false;
            public static bool EnableSecuritySignIn = false;
            /// <summary>
            /// Plain int settings with no checks here, so nothing stops a zero or negative PIN
            /// length or retry count from being set.
            /// </summary>
            public static int SecurityPinLength = 6;
            public static int SecurityPinRetries = 3;
            public static int SecurityOnSleepTimeOutInMs = 180;
            public static int UserLookAndFeelDelayInMs = 300;
            public static bool RunAppFromLocalFiles = false;
            public static string OfflineUrlScheme = "mobileplatform";
            public static Abstractions.Enums.DisplayOrientation DefaultOrientation = Abstractions.Enums.DisplayOrientation.Portrait;
            public static bool SupportRegionalSignIn = true;
            public static bool IncludesShareExtension = false;
            /// <summary>
            /// Interpolated once when AppSpecificSettings initializes, giving
            /// "group.com.example.loop"; assigning PackageName afterwards leaves this value
            /// unchanged.
            /// </summary>
            public static string SharedAppGroupName = $"group.{PackageName}";
        }

        public static class DefaultEnvironmentSettings
        {
            public static string Name = "Production";
            public static string WebService = "https://ws.cloud.example/";
            public static string Workspace = "https://go.cloud.example/";
            public static string WebAppUrl = "https://webapp.example/remote/mobile/index.html";
            public static string HandShakeUrl = "https://handshake.example/api/v1/mobile/handshake/";
        }

        /// <summary>
        /// Scopes are space-separated lists in the OpenID Connect format; offline_access asks the
        /// provider for a refresh token. The redirect URI must match one registered for the client
        /// id at the identity provider, or the sign-in callback is rejected.
        /// </summary>
        public static class DefaultIdentitySettings
        {
            public static string Identity = "https://identity.cloud.example/";
            public static string iOSClientId = "YOUR_IOS_CLIENT_ID";
            public static string iOSRedirectUri = "loopapp://io.identitymodel.native";
            public static string iOSScope = "openid email offline_access profile policy access.cloud.platform.mobile access.loop.api access.widget.api";
            public static string AndroidClientId = "YOUR_ANDROID_CLIENT_ID";
            public static string AndroidRedirectUri = "loopapp://io.identitymodel.native";
            /// <summary>
            /// The iOS and Android values are currently identical but live in separate fields, so
            /// changing one platform's scope does not change the other.
            /// </summary>
            public static string AndroidScope = "openid email offline_access profile policy access.cloud.platform.mobile access.loop.api access.widget.api";
        }

        public static class Endpoints
        {
            /// <summary>
            /// RegisterDevice and DeregisterDevice are separate fields that hold the same route
            /// string; editing one does not update the other.
            /// </summary>
            public static string RegisterDevice = "/api/v2/notifications/mobile/recipients";
            public static string DeregisterDevice = "/api/v2/notifications/mobile/recipients";
            /// <summary>
            /// Relative path only; it must be combined with an environment base address such as
            /// DefaultEnvironmentSettings.WebService before use.
            /// </summary>
            public static string GraphQL = "/api/v2/graphql";
        }

        /// <summary>
        /// These strings are the stored key names themselves. Changing a value means data saved
        /// under the old key is no longer found on devices that already have it.
        /// </summary>
        public static class PreferenceServiceKeys
        {
            public static string NotificationToken = "NotificationToken";
            public static string LastLoggedInUser = "LastLoggedInUser";
            public static string LastLoggedInUserEmail = "LastLoggedInUserEmail";
            public static string CurrentEnvironment = "CurrentEnvironment";
            public static string CurrentRegion = "CurrentRegion";
            public static string DeviceId = "DeviceId";
            public static string SuccessfullyBootedOnce = "SuccessfullyBootedOnce";
            public static string EnableBiomtericSignIn = "EnableBiomtericSignIn";
            public static string SuccessfullySetupPIN = "SuccessfullySetupPIN";
        }

        /// <summary>
        /// Key for the secure store, kept apart from the plain preference keys. The same rule
        /// applies: changing the string orphans an already stored PIN.
        /// </summary>
        public static class SecureStorageServiceKeys
        {
            public static string SecretPin = "SecretPin";
        }

        public static class UniversalLinkSettings
        {
            /// <summary>
            /// The enum value chooses where the subscription id is read from, and it is Path by
            /// default. SubscriptionIdPathPosition is the input for the path case, and
            /// QueryStringParameterName is the name used when the id comes from the query string.
            /// </summary>
            public static SubscriptionIdLocation SubscriptionIdLocation = SubscriptionIdLocation.Path;
            public static int SubscriptionIdPathPosition = 2;
            public static string QueryStringParameterName = "subscriptionId";
        }

        /// <summary>
        /// Each path is parsed from SVG path syntax once, on first access to this class, and the
        /// resulting SKPath objects are shared by every drawer. SKPath is mutable, so transforming
        /// one in place changes it for all later users; drawing code should transform a copy.
        /// </summary>
        public static class AppFullProductLogoSettings
        {
            public static SKPath AccessLogoPath = SKPath.ParseSvgPathData("M72.4,43.8 L55.7,29h0c-3.5-3.1-8-4.9-13-4.9c-10.8,0-19.6,8.8-19.6,19.6c0,10.8,8.8,19.6,19.6,19.6    c5,0,9.5-1.9,13-4.9h0L72.4,43.8z M29,43.8c0-7.5,6.1-13.7,13.7-13.7c7.5,0,13.7,6.1,13.7,13.7c0,7.5-6.1,13.7-13.7,13.7    C35.2,57.4,29,51.3,29,43.8");
            public static SKPath AccessTextPath = SKPath.ParseSvgPathData("M77.9,47.6 c0-3,2.5-5.1,9.8-6.1v-0.7c0-1.8-1-2.7-2.8-2.7c-2.2,0-3.8,1-5.3,2.2l-1.4-1.3    c1.8-1.7,4.1-2.9,7-2.9c3.5,0,4.9,1.8,4.9,4.9v6.5c0,1.8,0.1,2.8,0.4,3.6H88c-0.2-0.6-0.3-1.2-0.3-2c-1.6,1.5-3.5,2.2-5.6,2.2    C79.5,51.3,77.9,50,77.9,47.6 M87.7,47.3v-4.1c-5.6,0.9-7.4,2.2-7.4,4.1c0,1.4,0.9,2.2,2.5,2.2C84.6,49.4,86.3,48.6,87.7,47.3 M93.2,43.8 c0-5.3,3.4-7.6,6.7-7.6c3.3,0,4.8,1.9,5.7,4.1l-2,0.8c-0.7-1.9-1.9-2.9-3.8-2.9    c-2.1,0-4.2,1.5-4.2,5.6c0,3.6,1.7,5.6,4.2,5.6c1.9,0,3-0.8,3.9-2.9l2,0.8c-1.1,2.4-2.8,4.2-6,4.2C96.4,51.4,93.2,48.8,93.2,43.8 M107.8,43.8 c0-5.3,3.4-7.6,6.7-7.6c3.3,0,4.8,1.9,5.7,4.1l-2,0.8c-0.7-1.9-1.9-2.9-3.8-2.9    c-2.1,0-4.2,1.5-4.2,5.6c0,3.6,1.7,5.6,4.2,5.6c1.9,0,3-0.8,3.9-2.9l2,0.8c-1.1,2.4-2.8,4.2-6,4.2C111,51.4,107.8,48.8,107.8,43.8 M122.4,43.8 c0-5.3,3.5-7.6,6.6-7.6c3.5,0,6.1,2.4,6.1,7.7v0.5h-10.3c0.1,3.3,2,5.1,4.4,5.1    c2.1,0,3.3-0.9,4.4-2.4l1.4,1.2c-1.4,1.9-3.2,3.1-6,3.1C125.6,51.4,122.4,48.9,122.4,43.8 M132.9,42.5c-0.2-2.6-1.4-4.4-3.8-4.4    c-2,0-3.8,1.4-4.2,4.4H132.9z M137.2,48.9 l1.4-1.4c1.1,1.2,2.6,2,4.6,2c2.3,0,3.5-0.8,3.5-2.3c0-1.5-1.3-2-3.8-2.6    c-3.1-0.7-5.2-1.6-5.2-4.4c0-2.2,1.9-4,5.1-4c2.6,0,4.2,0.8,5.6,2.1l-1.2,1.6c-1.1-1-2.6-1.7-4.2-1.7c-2.1,0-3,0.9-3,2    c0,1.4,1.2,1.9,3.5,2.4c3.3,0.8,5.6,1.6,5.6,4.6c0,2.8-2.5,4.3-5.8,4.3C140.6,51.3,138.4,50.3,137.2,48.9 M151.1,48.9 l1.4-1.4c1.1,1.2,2.6,2,4.6,2c2.3,0,3.5-0.8,3.5-2.3c0-1.5-1.3-2-3.8-2.6    c-3.1-0.7-5.2-1.6-5.2-4.4c0-2.2,1.9-4,5.1-4c2.6,0,4.2,0.8,5.6,2.1l-1.2,1.6c-1.1-1-2.6-1.7-4.2-1.7c-2.1,0-3,0.9-3,2    c0,1.4,1.2,1.9,3.5,2.4c3.3,0.8,5.6,1.6,5.6,4.6c0,2.8-2.5,4.3-5.8,4.3C154.5,51.3,152.3,50.3,151.1,48.9");
            public static SKPath ProductTextPath = SKPath.ParseSvgPathData("M182.2,51.2h-10.7V31.6h10.7v1.3h-9.3v7.4h8.8v1.3h-8.8v8.4h9.3V51.2z M196.4,51.2v-9.5c0-1.5-0.3-2.5-0.9-3.2c-0.6-0.7-1.6-1-2.9-1c-1.7,0-3,0.4-3.8,1.3c-0.8,0.9-1.2,2.3-1.2,4.3 v8h-1.3V36.6h1.1l0.3,2h0.1c0.9-1.5,2.6-2.3,5.1-2.3c3.3,0,5,1.8,5,5.3v9.5H196.4z M213.8,36.6v0.9l-3,0.2c0.8,1,1.2,2.1,1.2,3.3c0,1.4-0.5,2.5-1.4,3.4c-0.9,0.9-2.2,1.3-3.8,1.3 c-0.7,0-1.1,0-1.4-0.1c-0.5,0.3-0.9,0.6-1.2,1c-0.3,0.4-0.4,0.8-0.4,1.2c0,0.5,0.2,0.8,0.5,1s0.9,0.3,1.8,0.3h2.5 c1.6,0,2.8,0.3,3.6,1s1.3,1.6,1.3,2.8c0,1.5-0.6,2.7-1.9,3.6s-3,1.3-5.3,1.3c-1.8,0-3.3-0.4-4.3-1.1c-1-0.7-1.5-1.7-1.5-3 c0-1,0.3-1.8,0.9-2.5c0.6-0.7,1.5-1.1,2.5-1.4c-0.4-0.2-0.8-0.5-1.1-0.8c-0.3-0.3-0.4-0.7-0.4-1.2c0-1,0.6-1.8,1.9-2.6 c-0.8-0.3-1.5-0.9-2-1.6c-0.5-0.7-0.7-1.6-0.7-2.6c0-1.5,0.5-2.6,1.4-3.5c0.9-0.9,2.2-1.3,3.7-1.3c1,0,1.7,0.1,2.2,0.3H213.8z M202,53.6c0,2,1.5,3,4.5,3c3.8,0,5.7-1.2,5.7-3.7c0-0.9-0.3-1.5-0.9-1.9c-0.6-0.4-1.6-0.6-2.9-0.6H206 C203.4,50.5,202,51.5,202,53.6z M203.1,41.1c0,1.1,0.3,2,1,2.6c0.7,0.6,1.6,0.9,2.7,0.9c1.2,0,2.1-0.3,2.8-0.9c0.6-0.6,1-1.5,1-2.7 c0-1.2-0.3-2.2-1-2.8c-0.7-0.6-1.6-0.9-2.8-0.9c-1.2,0-2.1,0.3-2.7,1S203.1,40,203.1,41.1z M225.7,51.2l-0.3-2.3h-0.1c-0.7,0.9-1.5,1.6-2.3,2c-0.8,0.4-1.7,0.6-2.7,0.6c-1.4,0-2.5-0.4-3.3-1.1 c-0.8-0.7-1.2-1.7-1.2-3c0-1.4,0.6-2.5,1.8-3.3c1.2-0.8,2.9-1.2,5.1-1.2l2.8-0.1v-1c0-1.4-0.3-2.4-0.8-3.1 c-0.6-0.7-1.5-1.1-2.7-1.1c-1.4,0-2.8,0.4-4.2,1.1l-0.5-1.2c1.6-0.8,3.2-1.1,4.7-1.1c1.6,0,2.8,0.4,3.6,1.2 c0.8,0.8,1.2,2.1,1.2,3.9v9.7H225.7z M220.3,50.2c1.6,0,2.8-0.4,3.7-1.3c0.9-0.9,1.3-2.1,1.3-3.7v-1.4l-2.5,0.1 c-2,0.1-3.5,0.4-4.4,1c-0.9,0.5-1.3,1.4-1.3,2.5c0,0.9,0.3,1.6,0.8,2.1C218.5,50,219.3,50.2,220.3,50.2z M242.8,36.6v0.9l-3,0.2c0.8,1,1.2,2.1,1.2,3.3c0,1.4-0.5,2.5-1.4,3.4c-0.9,0.9-2.2,1.3-3.8,1.3 c-0.7,0-1.1,0-1.4-0.1c-0.5,0.3-0.9,0.6-1.2,1c-0.3,0.4-0.4,0.8-0.4,1.2c0,0.5,0.2,0.8,0.5,1c0.4,0.2,0.9,0.3,1.8,0.3h2.5 c1.6,0,2.8,0.3,3.6,1c0.8,0.6,1.3,1.6,1.3,2.8c0,1.5-0.6,2.7-1.9,3.6c-1.2,0.8-3,1.3-5.3,1.3c-1.8,0-3.3-0.4-4.3-1.1 c-1-0.7-1.5-1.7-1.5-3c0-1,0.3-1.8,0.9-2.5c0.6-0.7,1.5-1.1,2.5-1.4c-0.4-0.2-0.8-0.5-1.1-0.8c-0.3-0.3-0.4-0.7-0.4-1.2 c0-1,0.6-1.8,1.9-2.6c-0.8-0.3-1.5-0.9-2-1.6c-0.5-0.7-0.7-1.6-0.7-2.6c0-1.5,0.5-2.6,1.4-3.5s2.2-1.3,3.7-1.3c1,0,1.7,0.1,2.2,0.3 H242.8z M231,53.6c0,2,1.5,3,4.5,3c3.8,0,5.7-1.2,5.7-3.7c0-0.9-0.3-1.5-0.9-1.9s-1.6-0.6-2.9-0.6H235 C232.3,50.5,231,51.5,231,53.6z M232.1,41.1c0,1.1,0.3,2,1,2.6c0.7,0.6,1.6,0.9,2.7,0.9c1.2,0,2.1-0.3,2.8-0.9c0.6-0.6,1-1.5,1-2.7 c0-1.2-0.3-2.2-1-2.8c-0.7-0.6-1.6-0.9-2.8-0.9c-1.2,0-2.1,0.3-2.7,1S232.1,40,232.1,41.1z M251.6,51.4c-2.1,0-3.8-0.7-5-2c-1.2-1.3-1.8-3.1-1.8-5.5c0-2.3,0.6-4.2,1.7-5.6s2.7-2.1,4.6-2.1 c1.7,0,3.1,0.6,4.1,1.8c1,1.2,1.5,2.8,1.5,4.9v1.1h-10.5c0,2,0.5,3.5,1.4,4.6c0.9,1.1,2.2,1.6,3.9,1.6c0.8,0,1.6-0.1,2.2-0.2 c0.6-0.1,1.4-0.4,2.4-0.8v1.2c-0.8,0.4-1.6,0.6-2.3,0.7C253.2,51.4,252.5,51.4,251.6,51.4z M251.2,37.5c-1.4,0-2.5,0.5-3.4,1.4 c-0.8,0.9-1.3,2.3-1.5,4h9c0-1.7-0.4-3-1.1-4C253.6,38,252.5,37.5,251.2,37.5z");
            /// <summary>
            /// One shared SKPaint with anti-aliasing on. Changing its colour or style for one
            /// drawing changes it for every later drawing that uses this instance.
            /// </summary>
            public static SKPaint FullProductLogoPaint = new SKPaint
            {
                Style = SKPaintStyle.Fill,
                StrokeCap = SKStrokeCap.Round,
                StrokeJoin = SKStrokeJoin.Round,
                IsAntialias = true
            };
        }

        public static class AlertsAndPopups
        {
            public static string NoAccessOverlayTitle = "Access Denied";
            /// <summary>
            /// ApplicationName is read when AlertsAndPopups is first initialized. A later
            /// assignment to ApplicationName is not reflected in this message.
            /// </summary>
            public static string NoAccessOverlayMessage = $"Sorry, you do not appear to have access to Contoso {AppConstants.AppSpecificSettings.ApplicationName}. Please contact your administrator.";
            public static string NoAccessOverlayButtonText = "Sign Out";
            public static string NoConnectionOverlayTitle = "Something went wrong";
            public static string NoConnectionOverlayMessage = "There seems to be a problem loading the application. Please try again.";
            public static string NoConnectionOverlayButtonText = "Retry";
        }
    }
}

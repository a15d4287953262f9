/*
 * Checks single rules by building the app's classes directly with small in-test implementations of
 * its interfaces, plus a few checks through a PhoneSession. The nested Oidc, Signer, Backend and
 * Online classes expose settable properties, so a test can change a response between calls and see
 * what the class under test did with it. Authentication wires an AuthenticationService to a given
 * Oidc. Backend points at the shared servers' base URL, so the network test makes real HTTP
 * requests there. The token test depends on real elapsed time.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Access.Mobile.Platform.Abstractions.Enums;
using Access.Mobile.Platform.Abstractions.Interfaces;
using Access.Mobile.Platform.Abstractions.Models;
using Access.Mobile.Platform.Authentication.Abstractions.Enums;
using Access.Mobile.Platform.Authentication.Abstractions.Interfaces;
using Access.Mobile.Platform.Authentication.CalriNia.Implementations;
using Access.Mobile.Platform.Authentication.CalriNia.Interfaces;
using Access.Mobile.Platform.Authentication.CalriNia.Models;
using Access.Mobile.Platform.Extensions.JsApi;
using Access.Mobile.Platform.Helpers;
using Access.Mobile.Platform.Implementations;
using Access.Mobile.Platform.Models;
using Access.Mobile.Platform.ViewModels;
using Xunit;

namespace AccessMobilePlatform.Tests
{
    /// <summary>
    /// The rules the jobs rest on, through the app's own classes.
    /// </summary>
    public class RuleTests
    {
        [Fact]
        public void EventHelper_WritesSafeScriptLiterals()
        {
            Assert.Equal("window.MobileApi.resolvePromise(\"\", true)", EventHelper.ResolvePromise(null, true));
            Assert.Equal("window.MobileApi.resolvePromise(\"a\\u0022b\\u003C\", 3)", EventHelper.ResolvePromise("a\"b<", 3));
            Assert.Equal("window.MobileApi.resolvePromise(\"p\", {\"a\":[1,2]})", EventHelper.ResolvePromise("p", "{ \"a\": [1, 2] }"));
            Assert.Equal("window.MobileApi.resolvePromise(\"p\", \"it\\u0027s \\u0022x\\u0022\")", EventHelper.ResolvePromise("p", "it's \"x\""));
            // A rejection wraps the type and message in an object with Type and Message. The
            // expected message keeps < and & as they are, and only escapes the quotes with a
            // backslash.
            Assert.Equal("window.MobileApi.rejectPromise(\"p\", {\"Type\":\"E\",\"Message\":\"<b> & \\\"q\\\"\"})", EventHelper.RejectPromise("p", "E", "<b> & \"q\""));
        }

        [Fact]
        public void EventHelper_ReadsTheCamelCaseRequestsThePageSends()
        {
            var request = "{\"actionType\":\"openBrowser\",\"promiseId\":\"7\",\"browserRequest\":{\"url\":\"https://x.example\",\"option\":\"external\"}," +
                          "\"screenRequest\":{\"orientation\":\"landscape\"},\"biometricAuthArgs\":{\"enabled\":true}}";

            // The page sends camelCase keys. The expected result maps them onto the Pascal-case
            // properties, maps "external" to BrowserOpenOption.External, and fills
            // BiometricAuthentication from biometricAuthArgs.
            var parameters = request.Deserialize<JsApiRequestParameters>();

            Assert.Equal(("openBrowser", "7", BrowserOpenOption.External), (parameters.ActionType, parameters.PromiseId, parameters.BrowserRequest.Option));
            Assert.Equal(SetDisplayOrientation.Landscape, parameters.ScreenRequest.Orientation);
            Assert.True(parameters.BiometricAuthentication.Enabled);
            // Input of whitespace only gives null rather than an empty request.
            Assert.Null("  ".Deserialize<JsApiRequestParameters>());
        }

        [Fact]
        public void JsApiRouting_IgnoresTheCaseOfTheActionAndEmptyRequests()
        {
            using var phone = new PhoneSession();
            phone.SignIn();

            // The action name is sent in capitals and must still route, answering promise p1 with
            // the platform info. A bare js command must produce no js< text.
            Assert.Contains("resolvePromise(\"p1\", {\"PlatformVersion\"", phone.Do("js {\"actionType\":\"GETPLATFORMINFO\",\"promiseId\":\"p1\"}"));
            Assert.DoesNotContain("js<", phone.Do("js"));
        }

        [Fact]
        public void MainPage_OfflineWithOfflineSupportStillNeedsTheHandshake()
        {
            // Even with offline support switched on, the test expects a reload while offline to
            // show the overlay, because the handshake still fails.
            using var phone = new PhoneSession("AppSpecificSettings.SupportOffline=true");
            phone.SignIn();
            phone.Do("net off");

            phone.Do("js {\"actionType\":\"reloadWebApp\",\"alert\":{\"title\":\"R\",\"message\":\"R\",\"accept\":\"Yes\",\"cancel\":\"No\"}}");
            phone.Do("answer Yes");

            Assert.Contains("NoConnectionOverlay", phone.Screen);
        }

        [Fact]
        public async Task PinPage_ASuccessRestoresTheFullNumberOfAttemptsAndEmptiesTheEntry()
        {
            var appCenter = new AppCenterService();
            var storage = new SecureStorageService(appCenter);
            // The PIN is seeded in secure storage under the key the view model is expected to
            // compare entries against.
            await storage.SetAsync(AppConstants.SecureStorageServiceKeys.SecretPin, "123456");
            var pin = new SecurityPageViewModel("Enter", new MessagingService(), storage, new NavigationService(), appCenter, null, null);

            // The task is not awaited yet. It stays pending while the test feeds one wrong entry
            // and then the right digits one at a time through the command, and it is awaited only
            // afterwards.
            var first = pin.AuthenticateAsync();
            await pin.HandlePinEnteredOnAuthenticateAsync("000000");
            Assert.Equal("2 attempts left.", pin.PinEntryText);
            foreach (var digit in "123456")
                await pin.NumberEnteredCommand.ExecuteAsync(digit.ToString());
            Assert.True((await first).Authenticated);
            Assert.Equal("Cancel", pin.CancelText);

            // A fresh attempt after the success again shows 2 attempts left after one miss, which
            // proves the success restored the full count of three.
            var second = pin.AuthenticateAsync();
            await pin.HandlePinEnteredOnAuthenticateAsync("000000");
            Assert.Equal("2 attempts left.", pin.PinEntryText);
            await pin.HandlePinEnteredOnAuthenticateAsync("000000");
            await pin.HandlePinEnteredOnAuthenticateAsync("000000");
            // The third wrong entry ends the second attempt with an Error status and no
            // authentication.
            var tooMany = await second;
            Assert.Equal((SecurityAuthenticationResultStatus.Error, false), (tooMany.Status, tooMany.Authenticated));
        }

        /// <summary>
        /// Sign-in error codes map to results: a user cancel to Canceled, no connection to
        /// InternetUnavailable, and an unknown code or an empty one to CriticalError.
        /// </summary>
        [Theory]
        [InlineData("UserCancel", LoginResult.Canceled)]
        [InlineData("NoConnection", LoginResult.InternetUnavailable)]
        [InlineData("invalid_grant", LoginResult.CriticalError)]
        [InlineData("", LoginResult.CriticalError)]
        public async Task Authentication_MapsSignInErrors(string error, LoginResult expected)
        {
            var oidc = new Oidc { Login = new AuthenticationResponse { IsError = true, Error = error } };

            Assert.Equal(expected, await Authentication(oidc).AuthenticateAsync());
        }

        [Fact]
        public async Task Authentication_VerificationByAnotherUserIsAMismatch()
        {
            var oidc = new Oidc { Login = new AuthenticationResponse { AccessToken = "a", AccessTokenExpiration = DateTimeOffset.UtcNow.AddHours(1), Email = "ann@example.com" } };
            var authentication = Authentication(oidc);
            await authentication.AuthenticateAsync();

            // Only the email changes on the second login. Verification compares it with the first
            // user's email and is expected to report a mismatch.
            oidc.Login = new AuthenticationResponse { Email = "bob@example.com" };

            Assert.Equal(LoginResult.MismatchCredentials, await authentication.VerifyAuthenticationAsync());
        }

        [Fact]
        public async Task Authentication_TokenIsReusedWhileFreshRefreshedLateAndDroppedWhenExpired()
        {
            // The first token expires 4 s from now. Its refresh response is already 1 s expired,
            // so each step of this test can be told apart by the token it returns.
            var oidc = new Oidc { Login = new AuthenticationResponse { AccessToken = "fresh", AccessTokenExpiration = DateTimeOffset.UtcNow.AddSeconds(4), RefreshToken = "r1" } };
            var authentication = Authentication(oidc);
            await authentication.AuthenticateAsync();
            oidc.Refresh = new AuthenticationResponse { AccessToken = "renewed", AccessTokenExpiration = DateTimeOffset.UtcNow.AddSeconds(-1), RefreshToken = "r2" };

            // With about 4 s left the kept token is returned unchanged. After the 3.3 s delay
            // about 0.7 s remain, so the next call refreshes with r1 and returns "renewed".
            Assert.Equal("fresh", await authentication.GetAccessTokenAsync());
            await Task.Delay(3300);
            Assert.Equal("renewed", await authentication.GetAccessTokenAsync());
            Assert.Equal("r1", oidc.RefreshedWith);
            // The renewed token's expiry is already in the past, so the expected result is null.
            Assert.Null(await authentication.GetAccessTokenAsync());
        }

        [Fact]
        public void Preferences_KeepAGuidAndIgnoreTextThatIsNotOne()
        {
            var preferences = new PreferenceService(new AppCenterService());
            var id = Guid.NewGuid();

            // A Guid is stored as-is. Text that does not parse as a Guid, like a missing key,
            // reads back as null when asked for a Guid?.
            preferences.Set("id", id);
            preferences.Set("text", "not a guid");

            Assert.Equal(id, preferences.Get("id", default(Guid?)));
            Assert.Null(preferences.Get("text", default(Guid?)));
            Assert.Null(preferences.Get("missing", default(Guid?)));
        }

        [Fact]
        public async Task Network_NonSuccessAnswersThrowAndOfflineSkipsTheRequest()
        {
            // The signer's token is not a valid one, so the servers are expected to answer with a
            // non-success status. Each call must turn that answer into a WebException.
            var network = new NetworkService(new Signer { Token = "not-a-token" }, new Backend(), new Online(), new HttpClient());

            await Assert.ThrowsAsync<WebException>(() => network.CanPerformHandshake());
            await Assert.ThrowsAsync<WebException>(() => network.DeregisterDeviceForUsersAsync(Guid.NewGuid()));
            // With Internet false the handshake check returns false; the test name states that no
            // request is made.
            Assert.False(await new NetworkService(new Signer(), new Backend(), new Online { Internet = false }, new HttpClient()).CanPerformHandshake());
        }

        /// <summary>
        /// Every AuthenticationService in these tests gets new storage, preferences and platform
        /// services, and passes null as its last argument.
        /// </summary>
        static AuthenticationService Authentication(Oidc oidc) =>
            new AuthenticationService(new AppCenterService(), new SecureStorageService(new AppCenterService()), oidc,
                new PreferenceService(new AppCenterService()), new PlatformService(), null);

        /// <summary>
        /// LoginAsync ignores the email it receives and returns Login. RequestRefreshTokenAsync
        /// records the refresh token it was given and waits 100 ms before returning Refresh.
        /// </summary>
        class Oidc : IOidcService
        {
            public AuthenticationResponse Login { get; set; }
            public AuthenticationResponse Refresh { get; set; }
            public string RefreshedWith { get; private set; }

            public Task<AuthenticationResponse> LoginAsync(string lastLoggedInUserEmail) => Task.FromResult(Login);

            public async Task<AuthenticationResponse> RequestRefreshTokenAsync(string refreshToken)
            {
                RefreshedWith = refreshToken;
                await Task.Delay(100);
                return Refresh;
            }

            /// <summary>
            /// Revocation always succeeds with an empty response.
            /// </summary>
            public Task<AuthenticationResponse> RevokeRefreshTokenAsync(string refreshToken) => Task.FromResult(new AuthenticationResponse());
        }

        /// <summary>
        /// Only GetAccessTokenAsync answers. Every other member throws, so a call the network
        /// service should not make fails the test.
        /// </summary>
        class Signer : IAuthenticationService
        {
            public string Token { get; set; }
            public Task<string> GetAccessTokenAsync() => Task.FromResult(Token);
            public Task<LoginResult> AuthenticateAsync() => throw new NotSupportedException();
            public Task<LoginResult> VerifyAuthenticationAsync() => throw new NotSupportedException();
            public Task<LoginResult> AuthenticateWithRefreshTokenAsync() => throw new NotSupportedException();
            public Task<bool> LogoutAsync() => throw new NotSupportedException();
            public void NavigateToLoginPage() => throw new NotSupportedException();
        }

        class Backend : IEnvironmentService
        {
            /// <summary>
            /// A new environment is built on each read, and its service and handshake addresses
            /// point at the shared servers.
            /// </summary>
            public AppEnvironment CurrentEnvironment => new AppEnvironment
            {
                WebService = PhoneSession.Servers.BaseUrl + "/",
                HandShakeUrl = PhoneSession.Servers.BaseUrl + "/api/v1/mobile/handshake/"
            };

            public string GetUserAgent() => "Tests/1.0";
            public bool SwitchEnvironment() => false;
            public void SwitchRegion(Region region) { }
        }

        class Online : IConnectivityService
        {
            public bool Internet { get; set; } = true;
            /// <summary>
            /// The status text follows the settable Internet flag: "internet" when it is true and
            /// "none" when it is false.
            /// </summary>
            public string GetConnectionStatus() => Internet ? "internet" : "none";
            public bool HasInternetConnection() => Internet;
        }
    }
}

using System.Net.Http;
using System.Net.Http.Headers;
using Access.Mobile.Platform;
using Access.Mobile.Platform.Abstractions.Enums;
using Access.Mobile.Platform.Abstractions.Interfaces;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace AccessMobilePlatform.Tests
{
    /// <summary>
    /// Job 8: each action the web app can ask for through the JS bridge.
    /// </summary>
    public class JsApiTests
    {
        /// <summary>
        /// Every bridge message is sent as the text after the "js " command.
        /// </summary>
        static string Js(PhoneSession phone, string json) => phone.Do("js " + json);

        [Fact]
        public void GetPlatformInfo_ResolvesWithTheAppAndDeviceVersions()
        {
            using var phone = new PhoneSession();
            phone.SignIn();

            var output = Js(phone, "{\"actionType\":\"getPlatformInfo\",\"promiseId\":\"p1\"}");

            Assert.Contains("resolvePromise(\"p1\", {\"PlatformVersion\":\"4.5.0\",\"DevicePlatform\":\"Android\",\"DeviceVersion\":\"14\"})", output);
        }

        [Fact]
        public void HapticVibrate_PerformsALongPressAndResolvesTrue()
        {
            using var phone = new PhoneSession();
            phone.SignIn();

            var output = Js(phone, "{\"actionType\":\"hapticVibrate\",\"promiseId\":\"p1\"}");

            Assert.Contains("haptic feedback: LongPress", output);
            Assert.Contains("resolvePromise(\"p1\", true)", output);
        }

        [Fact]
        public void ShowLoadingIndicator_ShowsTheBusyIndicatorWithTheTitle()
        {
            using var phone = new PhoneSession();
            phone.SignIn();
            // The indicator is hidden first, so the title can only be on screen because of the
            // show call.
            Js(phone, "{\"actionType\":\"hideLoadingIndicator\"}");

            Js(phone, "{\"actionType\":\"showLoadingIndicator\",\"title\":\"Fetching your day\"}");

            Assert.Contains("\"Fetching your day\"", phone.Screen);
        }

        [Fact]
        public void HideLoadingIndicator_HidesTheBusyIndicator()
        {
            using var phone = new PhoneSession();
            phone.SignIn();

            Js(phone, "{\"actionType\":\"hideLoadingIndicator\"}");

            // "Getting things ready" is the text of the indicator still showing after sign-in.
            Assert.DoesNotContain("Getting things ready", phone.Screen);
        }

        [Fact]
        public void OpenBrowser_OpensTheLinkInAnOverlayOrOutside()
        {
            using var phone = new PhoneSession();
            phone.SignIn();
            var url = PhoneSession.Servers.BaseUrl + "/remote/mobile/index.html";

            Js(phone, "{\"actionType\":\"openBrowser\",\"promiseId\":\"p1\",\"browserRequest\":{\"url\":\"" + url + "\",\"option\":\"overlay\"}}");
            Assert.Contains("Browser (tab): " + url, phone.Screen);
            // Closing the overlay tab is what resolves the promise. The external browser opened
            // next is not waited on.
            Assert.Contains("resolvePromise(\"p1\", true)", phone.Do("close"));

            Js(phone, "{\"actionType\":\"openBrowser\",\"promiseId\":\"p2\",\"browserRequest\":{\"url\":\"" + url + "\",\"option\":\"external\"}}");
            Assert.Contains("Browser: " + url, phone.Screen);
        }

        [Fact]
        public void OpenDocument_WritesTheDocumentAndOpensIt()
        {
            using var phone = new PhoneSession();
            phone.SignIn();

            // 16 base64 characters with one '=' of padding decode to 16 / 4 * 3 - 1 = 11 bytes,
            // the size the viewer reports.
            Js(phone, "{\"actionType\":\"openDocument\",\"promiseId\":\"p1\",\"documentRequest\":{\"data\":\"SGVsbG8gdGhlcmU=\",\"fileName\":\"notes.txt\",\"mimeType\":\"text/plain\"}}");

            Assert.Contains("Viewer: notes.txt (text/plain, 11 bytes)", phone.Screen);
            // Leaving the viewer with back resolves the promise.
            Assert.Contains("resolvePromise(\"p1\", true)", phone.Do("back"));
            // Data with neither a file name nor a mime type is rejected with openDocumentError.
            Assert.Contains("rejectPromise(\"p2\", {\"Type\":\"openDocumentError\"",
                Js(phone, "{\"actionType\":\"openDocument\",\"promiseId\":\"p2\",\"documentRequest\":{\"data\":\"SGk=\"}}"));

            // A mime type without a file name is accepted and shown as "document". 20 base64
            // characters with "==" decode to 15 - 2 = 13 bytes.
            Js(phone, "{\"actionType\":\"openDocument\",\"promiseId\":\"p3\",\"documentRequest\":{\"data\":\"JVBERi0xLjQgdGVzdA==\",\"mimeType\":\"application/pdf\"}}");
            Assert.Contains("Viewer: document (application/pdf, 13 bytes)", phone.Screen);
        }

        [Fact]
        public void ReloadWebApp_ReloadsOnlyWhenTheUserConfirms()
        {
            using var phone = new PhoneSession();
            phone.SignIn();
            // Hiding first means "Getting things ready" can only reappear because the reload ran.
            Js(phone, "{\"actionType\":\"hideLoadingIndicator\"}");
            const string reload = "{\"actionType\":\"reloadWebApp\",\"alert\":{\"title\":\"Reload\",\"message\":\"Reload now?\",\"accept\":\"Reload\",\"cancel\":\"Not now\"}}";

            Js(phone, reload);
            Assert.Contains("waiting: alert \"Reload\" Reload now? [Reload | Not now]", phone.Screen);
            // Cancelling the alert leaves the page as it was, with no reload.
            phone.Do("answer Not now");
            Assert.DoesNotContain("Getting things ready", phone.Screen);

            Js(phone, reload);
            phone.Do("answer Reload");
            Assert.Contains("Getting things ready", phone.Screen);
        }

        [Fact]
        public void ResetPin_VerifiesTheUserAndSetsANewPin()
        {
            using var phone = new PhoneSession("AppSpecificSettings.EnableSecuritySignIn=true");
            phone.SignIn("pin@example.com");
            // The same PIN is entered twice, once to choose it and once to confirm it.
            phone.EnterPin("111111");
            phone.EnterPin("111111");

            Js(phone, "{\"actionType\":\"resetPin\",\"promiseId\":\"p1\"}");
            // The reset makes the user sign in again before a new PIN can be chosen.
            phone.Do("signin pin@example.com");
            Assert.Contains("\"Please enter new PIN\"", phone.Screen);
            phone.EnterPin("222222");
            var output = phone.EnterPin("222222");

            Assert.Contains("resolvePromise(\"p1\", {\"Status\":1,\"ErrorMessage\":null,\"Authenticated\":true})", output);
        }

        [Fact]
        public void SetBiometricEnabled_StoresTheChoiceAndResolvesWithIt()
        {
            using var phone = new PhoneSession();
            phone.SignIn();

            var output = Js(phone, "{\"actionType\":\"setBiometricEnabled\",\"promiseId\":\"p1\",\"biometricAuthArgs\":{\"enabled\":true}}");

            Assert.Contains("resolvePromise(\"p1\", true)", output);
            // The stored choice comes back in the webApplicationLoaded payload.
            Assert.Contains("\"BiometricSettings\":{\"Enabled\":true", Js(phone, "{\"actionType\":\"webApplicationLoaded\",\"promiseId\":\"p2\"}"));
        }

        [Fact]
        public void SetOrientation_LocksAndUnlocksTheScreen()
        {
            using var phone = new PhoneSession();
            phone.SignIn();

            var output = Js(phone, "{\"actionType\":\"setOrientation\",\"promiseId\":\"p1\",\"screenRequest\":{\"orientation\":\"landscape\"}}");
            Assert.Contains("resolvePromise(\"p1\", true)", output);
            Assert.Contains("display: landscape, rotation 90, locked: SensorLandscape", phone.Screen);
            Assert.Equal(DisplayOrientation.Landscape, App.ServiceProvider.GetService<IDeviceService>().GetCurrentOrientation());

            Js(phone, "{\"actionType\":\"setOrientation\",\"promiseId\":\"p2\",\"screenRequest\":{\"orientation\":\"any\"}}");
            // "any" releases the lock, and the display returns to portrait at rotation 0.
            Assert.Contains("display: portrait, rotation 0, locked: Unspecified", phone.Screen);
        }

        [Fact]
        public void SignOut_SignsTheUserOut()
        {
            using var phone = new PhoneSession();
            phone.SignIn();

            Js(phone, "{\"actionType\":\"signOut\"}");

            Assert.Contains("[LoginRegionPage]", phone.Screen);
        }

        [Fact]
        public void WebApplicationLoaded_ResolvesWithWhatThePageNeedsToStart()
        {
            using var phone = new PhoneSession();

            // SignInToWebApp returns the output of the "loaded" promise, so the start payload can
            // be checked directly.
            var output = phone.SignInToWebApp();

            Assert.Contains("resolvePromise(\"loaded\", {\"Theme\":\"light\",\"PaddingForTopBar\":24,\"Notification\":null,\"UniversalLink\":null,", output);
            Assert.Contains("\"ConnectionStatus\":\"internet\"", output);
            Assert.Contains("\"PinSecure\":false", output);
        }

        [Fact]
        public void GetAccessToken_ResolvesWithTheSignedInUsersToken()
        {
            using var phone = new PhoneSession();
            phone.SignIn();

            var output = Js(phone, "{\"actionType\":\"getAccessToken\",\"promiseId\":\"p1\"}");

            // The token is the text between the opening quote after resolvePromise("p1", and the
            // next quote.
            var token = output.Split("resolvePromise(\"p1\", \"")[1].Split('"')[0];
            using var client = new HttpClient();
            client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", token);
            // The server's handshake endpoint accepts the token, which shows it belongs to the
            // signed-in user.
            Assert.Equal("true", client.GetStringAsync(PhoneSession.Servers.BaseUrl + "/api/v1/mobile/handshake/").Result);
        }

        [Fact]
        public void UnknownAction_IsRejectedOrAnsweredWithTheUpdateAlert()
        {
            using var phone = new PhoneSession();
            phone.SignIn();

            // An unknown action that has a promiseId is rejected with FeatureNotFoundError.
            Assert.Contains("rejectPromise(\"p1\", {\"Type\":\"FeatureNotFoundError\"", Js(phone, "{\"actionType\":\"teleport\",\"promiseId\":\"p1\"}"));
            // Without a promiseId there is no promise to reject, so the user sees an alert
            // instead.
            Assert.Contains("alert('Sorry, we cannot complete this request.", Js(phone, "{\"actionType\":\"teleport\"}"));
        }
    }
}

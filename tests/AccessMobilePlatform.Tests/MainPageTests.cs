/*
 * Drives a phone through PhoneSession and checks the screen text and the shared server log for
 * five things: the main page's web view, the no-connection overlay, device registration and
 * sign-out. Each test builds its own session. The session constructor resets the app settings and
 * then applies any extra settings passed in, so each of the failing-handshake and 404 cases needs
 * only one overriding setting. The server log is shared by every test, so checks on it search by
 * content or take the latest match instead of counting entries.
 */
using System.Linq;
using Xunit;

namespace AccessMobilePlatform.Tests
{
    /// <summary>
    /// Jobs 6, 7 and 9: the main page and its web app, device registration, and sign-out.
    /// </summary>
    public class MainPageTests
    {
        /// <summary>
        /// Built the same way as the WebAppUrl default that PhoneSession applies, so the web-view
        /// assertions compare against the exact address the session gives the app.
        /// </summary>
        static string WebAppUrl => PhoneSession.Servers.BaseUrl + "/remote/mobile/index.html";

        [Fact]
        public void MainPage_LoadsTheWebAppAfterTheHandshakeWithItsBusyMessage()
        {
            using var phone = new PhoneSession();

            phone.SignIn();

            Assert.Contains($"web view: {WebAppUrl} (200 Engage The web app.)", phone.Screen);
            Assert.Contains("\"Getting things ready...\"", phone.Screen);
            Assert.DoesNotContain("Overlay", phone.Screen);
        }

        [Fact]
        public void MainPage_OfflineShowsTheNoConnectionOverlayAndRetryLoads()
        {
            using var phone = new PhoneSession();
            phone.SignIn();
            phone.Do("net off");

            // The reload request carries its own confirm dialog. Answering with its accept label
            // while the network is off is what the next assertion expects to raise the overlay.
            phone.Do("js {\"actionType\":\"reloadWebApp\",\"alert\":{\"title\":\"Reload\",\"message\":\"Reload?\",\"accept\":\"Yes\",\"cancel\":\"No\"}}");
            phone.Do("answer Yes");
            Assert.Contains("NoConnectionOverlay", phone.Screen);

            // The network is restored before tapping Retry, so the overlay should clear and the
            // web view should show a 200 load of the same page.
            phone.Do("net on");
            phone.Do("tap Retry");
            Assert.DoesNotContain("NoConnectionOverlay", phone.Screen);
            Assert.Contains($"web view: {WebAppUrl} (200", phone.Screen);
        }

        [Fact]
        public void MainPage_FailedHandshakeShowsTheNoConnectionOverlay()
        {
            // PhoneSession replaces {servers} with the shared servers' base URL, so the handshake
            // goes to a path on the same host that the test expects to fail.
            using var phone = new PhoneSession("DefaultEnvironmentSettings.HandShakeUrl={servers}/api/v1/mobile/missing/");

            phone.SignIn();

            Assert.Contains("\"Something went wrong\"", phone.Screen);
            Assert.Contains("[Retry]", phone.Screen);
        }

        [Fact]
        public void MainPage_HttpErrorOnTheWebAppPageShowsTheNoConnectionOverlay()
        {
            // Only the page address changes here. The handshake keeps its default and succeeds, so
            // the overlay comes from the page's 404 status alone.
            using var phone = new PhoneSession("DefaultEnvironmentSettings.WebAppUrl={servers}/remote/mobile/missing.html");

            phone.SignIn();

            Assert.Contains("(404", phone.Screen);
            Assert.Contains("NoConnectionOverlay", phone.Screen);
        }

        [Fact]
        public void DeviceRegistration_RegistersAfterTheMainPageStartsAndDeregistersOnSignOut()
        {
            using var phone = new PhoneSession();
            // The notification token is set before sign-in so that the registration made once the
            // main page starts can carry it.
            phone.Do("token firebase-token-1");

            phone.SignIn("devices@example.com");
            // Last picks this test's registration, because entries from earlier tests remain in
            // the shared log. Split(' ')[1] takes the entry's second space-separated word as the
            // device id.
            var registered = PhoneSession.Servers.Changes.Last(c => c.EndsWith("registered for devices@example.com"));
            var deviceId = registered.Split(' ')[1];
            Assert.Equal("firebase-token-1", PhoneSession.Servers.Devices[deviceId].GetProperty("NotificationToken").GetString());

            phone.Do("js {\"actionType\":\"signOut\"}");
            Assert.False(PhoneSession.Servers.Devices.ContainsKey(deviceId));
        }

        [Fact]
        public void SignOut_RevokesTheRefreshTokenAndShowsTheLoginPage()
        {
            using var phone = new PhoneSession();
            phone.SignIn("leaver@example.com");

            phone.Do("js {\"actionType\":\"signOut\"}");

            // Revocation is checked in the server log, and the login page must still show after a
            // restart, meaning no sign-in was kept.
            Assert.Contains("refresh token revoked for leaver@example.com", PhoneSession.Servers.Changes);
            Assert.Contains("[LoginRegionPage]", phone.Screen);
            phone.Do("restart");
            Assert.Contains("[LoginRegionPage]", phone.Screen);
        }
    }
}

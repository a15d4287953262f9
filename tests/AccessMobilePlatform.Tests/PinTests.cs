/*
 * Exercises the PIN page, fingerprint sign-in and resume through PhoneSession, mostly with
 * security sign-in switched on. SignedInWithPin signs in and enters the same six digits twice,
 * once to set the PIN and once to verify it, so later tests start from a kept PIN. In those tests
 * a restart leads to PIN entry rather than the login page. Assertions read the screen, the
 * returned output of a single command, or the shared server change log, where entries from earlier
 * tests remain.
 */
using System.Linq;
using Xunit;

namespace AccessMobilePlatform.Tests
{
    /// <summary>
    /// Jobs 12 and 13: the PIN security page, biometric sign-in, and sleep and resume.
    /// </summary>
    public class PinTests
    {
        /// <summary>
        /// Passed as a PhoneSession setting. Without it, a session starts from the AppConstants
        /// values captured when PhoneSession was first used, because every constructor restores
        /// them.
        /// </summary>
        const string Secure = "AppSpecificSettings.EnableSecuritySignIn=true";

        /// <summary>
        /// Returns the session without disposing it. Callers own it and wrap it in using, whose
        /// Dispose kills the app and deletes its data directory.
        /// </summary>
        static PhoneSession SignedInWithPin(params string[] settings)
        {
            var phone = new PhoneSession(settings);
            phone.SignIn("pin@example.com");
            phone.EnterPin("123456");
            phone.EnterPin("123456");
            return phone;
        }

        [Fact]
        public void PinSetup_IsNeededBeforeTheKeptSignInAndStartsAgainOnAMismatch()
        {
            using var phone = new PhoneSession(Secure);
            phone.SignIn("nopin@example.com");
            // Cancelling PIN setup and restarting must land on the login page. The server log must
            // also show no token refresh for this user, so the sign-in was not kept without a PIN.
            phone.Do("tap Cancel");
            phone.Do("restart");
            Assert.Contains("[LoginRegionPage]", phone.Screen);
            Assert.DoesNotContain("tokens refreshed for nopin@example.com", PhoneSession.Servers.Changes);

            phone.SignIn("nopin@example.com");
            Assert.Contains("\"Please setup a PIN\"", phone.Screen);

            phone.EnterPin("123456");
            Assert.Contains("\"Please verify PIN\"", phone.Screen);
            // EnterPin joins the output of every tap, so the vibration from the mismatch is found
            // in the returned text rather than on the screen.
            Assert.Contains("vibrate 300 ms", phone.EnterPin("654321"));
            Assert.Contains("\"PIN's do not match, please retry\"", phone.Screen);

            // After the mismatch, setup starts again from the first entry, so two matching entries
            // are needed to reach the main page.
            phone.EnterPin("123456");
            phone.EnterPin("123456");
            Assert.Contains("[MainPage]", phone.Screen);
            Assert.DoesNotContain("[SecurityPage]", phone.Screen);
        }

        [Fact]
        public void PinAuthentication_CountsAttemptsLeftAndSignsOutAfterTooMany()
        {
            using var phone = SignedInWithPin(Secure);

            phone.Do("restart");
            Assert.Contains("[EntryPage]", phone.Screen);
            Assert.Contains("\"Please enter PIN\"", phone.Screen);
            // Three wrong entries in a row: the counter reads 2 and then 1. The third ends on the
            // login page, with revocation as the latest server change and no kept sign-in after a
            // restart.
            phone.EnterPin("000000");
            Assert.Contains("\"2 attempts left.\"", phone.Screen);
            phone.EnterPin("000000");
            Assert.Contains("\"1 attempts left.\"", phone.Screen);
            phone.EnterPin("000000");

            Assert.Contains("[LoginRegionPage]", phone.Screen);
            Assert.Equal("refresh token revoked for pin@example.com", PhoneSession.Servers.Changes.Last());
            phone.Do("restart");
            Assert.Contains("[LoginRegionPage]", phone.Screen);
        }

        [Fact]
        public void PinAuthentication_RightPinSignsInAndDeleteAndCancelWork()
        {
            using var phone = SignedInWithPin(Secure);
            phone.Do("restart");

            // With one digit entered the button reads Delete. Deleting back to an empty entry
            // turns it back into Cancel.
            phone.Do("tap 9");
            Assert.Contains("\"Delete\"", phone.Screen);
            phone.Do("tap Delete");
            Assert.Contains("\"Cancel\"", phone.Screen);
            phone.EnterPin("123456");
            Assert.Contains("[MainPage]", phone.Screen);

            phone.Do("restart");
            // Cancelling PIN entry after a restart drops the kept sign-in and shows the login
            // page.
            phone.Do("tap Cancel");
            Assert.Contains("[LoginRegionPage]", phone.Screen);
        }

        [Fact]
        public void PinReset_ReverifiesTheUserAndTakesANewPin()
        {
            using var phone = SignedInWithPin(Secure);
            phone.Do("restart");

            // Reset sends the user back through the browser sign-in. The new PIN then needs
            // entering twice, and the PIN page must accept it after a restart.
            phone.Do("tap Reset");
            phone.Do("signin pin@example.com");
            Assert.Contains("\"Please enter new PIN\"", phone.Screen);
            phone.EnterPin("246810");
            phone.EnterPin("246810");
            Assert.Contains("[MainPage]", phone.Screen);

            phone.Do("restart");
            phone.EnterPin("246810");
            Assert.Contains("[MainPage]", phone.Screen);
        }

        [Fact]
        public void PinReset_ByAnotherUserIsRefused()
        {
            using var phone = SignedInWithPin(Secure);
            phone.Do("restart");

            phone.Do("tap Reset");
            // The reset sign-in uses a different email from the PIN owner, and the screen must
            // wait on the refusal alert.
            phone.Do("signin someone.else@example.com");

            Assert.Contains("waiting: alert \"PIN reset failed\" Not possible to reset PIN as the currently signed user is different", phone.Screen);
        }

        [Fact]
        public void BiometricEnrolment_AfterSetupLetsTheFingerprintSignIn()
        {
            using var phone = new PhoneSession(Secure);
            // The fingerprint is made available before sign-in, so the enrolment prompt follows
            // PIN setup. On a restart, the fingerprint prompt replaces PIN entry.
            phone.Do("finger available");
            phone.SignIn();
            phone.EnterPin("123456");
            phone.EnterPin("123456");
            Assert.Contains("waiting: fingerprint Enable biometric sign in [Not now]", phone.Screen);
            phone.Do("finger ok");
            Assert.Contains("[MainPage]", phone.Screen);

            phone.Do("restart");
            Assert.Contains("waiting: fingerprint Sign in [Use PIN]", phone.Screen);
            phone.Do("finger ok");
            Assert.Contains("[MainPage]", phone.Screen);
        }

        [Fact]
        public void Resume_TellsTheWebAppAboutTheDevice()
        {
            using var phone = new PhoneSession();
            phone.SignInToWebApp();

            phone.Do("home");
            var output = phone.Do("open");

            // The page is only told of a resume after home and open. The payload must report the
            // theme, null notification and link, the connection status and biometric settings that
            // are off and unsupported.
            Assert.Contains("appOnResumeEvent({\"Theme\":\"light\",\"Notification\":null,\"UniversalLink\":null,", output);
            Assert.Contains("\"ConnectionStatus\":\"internet\",\"BiometricSettings\":{\"Enabled\":false,\"Supported\":false}", output);
        }

        [Fact]
        public void Resume_PastTheTimeoutNeedsThePinOrSignsOut()
        {
            // A zero sleep timeout makes any trip to the home screen and back count as past the
            // timeout. Opening the app therefore asks for the PIN, and cancelling it signs out.
            using var phone = SignedInWithPin(Secure, "AppSpecificSettings.SecurityOnSleepTimeOutInMs=0");

            phone.Do("home");
            phone.Do("open");
            Assert.Contains("\"Please enter PIN\"", phone.Screen);
            phone.Do("tap Cancel");

            Assert.Contains("[LoginRegionPage]", phone.Screen);
        }
    }
}

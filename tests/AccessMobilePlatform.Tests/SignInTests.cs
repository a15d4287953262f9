/*
 * Checks the start and sign-in flow from a fresh PhoneSession. It covers which login page appears,
 * the browser sign-in and its failure paths, the region tiles, the hidden environment switch and
 * the no-network image. Most checks read the launch output or the screen after a command. The
 * server's change log and user-agent list are shared by every test, so checks search them for
 * matching entries.
 */
using System;
using System.Linq;
using Access.Mobile.Platform;
using Access.Mobile.Platform.Abstractions.Interfaces;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace AccessMobilePlatform.Tests
{
    /// <summary>
    /// Jobs 1 to 5: the start, sign-in, the region tiles, the environment switch and the
    /// no-network indicator.
    /// </summary>
    public class SignInTests
    {
        [Fact]
        public void Start_ShowsTheLoginPageThenSignsInWithTheKeptRefreshToken()
        {
            using var phone = new PhoneSession();
            Assert.Contains("[LoginRegionPage]", phone.Output);

            phone.SignIn("start@example.com");
            // A restart after sign-in must go straight to the main page. The log must show a token
            // refresh for this user, which means the refresh token was kept.
            phone.Do("restart");

            Assert.Contains("[MainPage]", phone.Screen);
            Assert.Contains("tokens refreshed for start@example.com", PhoneSession.Servers.Changes);
        }

        [Fact]
        public void Start_ShowsThePlainLoginPageWithoutRegionalSignIn()
        {
            using var phone = new PhoneSession("AppSpecificSettings.SupportRegionalSignIn=false");

            Assert.Contains("[LoginPage]", phone.Output);
            Assert.DoesNotContain("UKTile", phone.Output);
        }

        [Fact]
        public void SignIn_GoesThroughTheBrowserToTheMainPage()
        {
            using var phone = new PhoneSession();

            phone.Do("tap SignIn");
            // Tapping SignIn must open the browser tab at the servers' authorize address, because
            // PhoneSession points identity at them.
            Assert.Contains($"Browser (tab): {PhoneSession.Servers.BaseUrl}/connect/authorize", phone.Screen);
            phone.Do("signin ann@example.com");

            Assert.Contains("[MainPage]", phone.Screen);
            Assert.Contains("tokens issued to ann@example.com", PhoneSession.Servers.Changes);
            // Only requests whose user agent starts with the app's prefix are checked. There must
            // be at least one, and in each of them the first and last index of the prefix must be
            // equal, so it appears only once.
            var appRequests = PhoneSession.Servers.UserAgents.Where(userAgent => userAgent.StartsWith("Engage/")).ToList();
            Assert.NotEmpty(appRequests);
            Assert.All(appRequests, userAgent => Assert.Equal(userAgent.IndexOf("Engage/"), userAgent.LastIndexOf("Engage/")));
        }

        [Fact]
        public void SignIn_ClosingTheBrowserReturnsToTheLoginPageWithoutAnAlert()
        {
            using var phone = new PhoneSession();

            phone.Do("tap SignIn");
            // Closing the browser counts as a cancel. The screen must return to the login page
            // with no alert and no busy message.
            phone.Do("close");

            Assert.Contains("[LoginRegionPage]", phone.Screen);
            Assert.DoesNotContain("waiting", phone.Screen);
            Assert.DoesNotContain("Getting things ready", phone.Screen);
        }

        [Fact]
        public void SignIn_FailureShowsTheSignInIssueAlert()
        {
            // Identity points at an address the test expects sign-in to fail against, which brings
            // up the sign-in issue alert.
            using var phone = new PhoneSession("DefaultIdentitySettings.Identity=http://localhost:9/");

            phone.Do("tap SignIn");

            Assert.Contains("waiting: alert \"Sign in issue\"", phone.Screen);
            phone.Do("answer OK");
            Assert.Contains("[Sign in]", phone.Screen);
        }

        [Fact]
        public void RegionTiles_MoveTheTickAndTheChoiceIsKept()
        {
            using var phone = new PhoneSession();
            // The tick starts on the UK tile. Moving it to ANZ must survive a restart, so the
            // choice is kept.
            Assert.Contains("UKTick", phone.Output);

            phone.Do("tap ANZTile");
            Assert.Contains("ANZTick", phone.Screen);
            Assert.DoesNotContain("UKTick", phone.Screen);

            phone.Do("restart");
            Assert.Contains("ANZTick", phone.Screen);
        }

        [Fact]
        public void EnvironmentSwitch_NeedsSevenTapsWithinASecondOfEachOther()
        {
            using var phone = new PhoneSession();

            // Two bursts of four logo taps separated by a 1.2 s gap never make seven close enough
            // together, so no alert appears. After another gap, seven taps in one burst switch to
            // the Local environment.
            phone.Do("tap Logo 4");
            phone.Do("wait 1.2");
            phone.Do("tap Logo 4");
            Assert.DoesNotContain("alert", phone.Screen);

            phone.Do("wait 1.2");
            phone.Do("tap Logo 7");
            Assert.Contains("waiting: alert \"New environment selected\" Selected environment Local", phone.Screen);
            var local = App.ServiceProvider.GetService<IEnvironmentService>().CurrentEnvironment;
            // The switch is confirmed through the app's environment service: identity must be the
            // local address, and the handshake path must be unchanged.
            Assert.Equal(("http://localhost:5080/", "/api/v1/mobile/handshake/"), (local.Identity, new Uri(local.HandShakeUrl).AbsolutePath));
        }

        [Fact]
        public void NoNetworkImage_FollowsConnectivity()
        {
            using var phone = new PhoneSession("AppSpecificSettings.SupportRegionalSignIn=false");

            // Regional sign-in is off for this test, so the plain login page is the one whose
            // image must follow connectivity off and on.
            phone.Do("net off");
            Assert.Contains("NoNetwork", phone.Screen);

            phone.Do("net on");
            Assert.DoesNotContain("NoNetwork", phone.Screen);
        }
    }
}

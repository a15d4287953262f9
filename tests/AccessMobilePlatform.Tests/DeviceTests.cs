using System;
using System.IO;
using System.Linq;
using SkiaSharp;
using Xunit;

namespace AccessMobilePlatform.Tests
{
    /// <summary>
    /// Jobs 10, 11 and 14 to 22: what reaches the app from the phone and its SDKs.
    /// </summary>
    public class DeviceTests
    {
        [Fact]
        public void PushNotification_GoesToTheShadeAndToTheWebAppWhenTapped()
        {
            using var phone = new PhoneSession();
            phone.SignInToWebApp();

            Assert.Contains("notification: Hello - World", phone.Do("push Hello|World|sub-1|{\"a\":1}"));
            Assert.Contains("1. Hello - World", phone.Do("notifications"));
            var output = phone.Do("open-notification 1");

            Assert.Contains("pushNotificationReceivedEvent({\"Title\":\"Hello\",\"Message\":\"World\",\"SubscriptionId\":\"sub-1\",\"CustomData\":\"{\\u0022a\\u0022:1}\"})", output);
            // Opening the notification also removes it from the shade.
            Assert.Contains("no notifications", phone.Do("notifications"));
        }

        [Fact]
        public void PushNotification_TappedWhenTheAppIsNotRunningIsKeptForTheWebApp()
        {
            using var phone = new PhoneSession();
            phone.SignIn();
            phone.Do("push Later|Read this|sub-2");
            // Killing the app first means the tap starts it cold. No event is raised, and the
            // notification waits in the webApplicationLoaded payload instead.
            StandIn.Handset.KillApp();

            Assert.DoesNotContain("pushNotificationReceivedEvent", phone.Do("open-notification 1"));
            Assert.Contains("[MainPage]", phone.Screen);

            Assert.Contains("\"Notification\":{\"Title\":\"Later\",\"Message\":\"Read this\",\"SubscriptionId\":\"sub-2\",\"CustomData\":null}", phone.Do(PhoneSession.WebApplicationLoaded));
        }

        [Fact]
        public void UniversalLink_ReachesTheWebAppWhenTheAppResumes()
        {
            using var phone = new PhoneSession();
            phone.SignInToWebApp();

            var output = phone.Do("link https://media-live.example/stories/abc/42");

            // A link on this host is handed to the web app on resume. A link on any other host, as
            // in the next step, opens in the browser instead.
            Assert.Contains("appOnResumeEvent({\"Theme\":\"light\",\"Notification\":null,\"UniversalLink\":\"https://media-live.example/stories/abc/42\"", output);
            phone.Do("link https://elsewhere.example/page");
            Assert.Contains("Browser: https://elsewhere.example/page", phone.Screen);
        }

        [Fact]
        public void BackButton_GoesBackInTheWebViewAboveItsHomeElseLeavesTheApp()
        {
            using var phone = new PhoneSession();
            phone.SignInToWebApp();
            phone.Do("js {\"actionType\":\"reloadWebApp\",\"alert\":{\"title\":\"Reload\",\"message\":\"Reload?\",\"accept\":\"Yes\",\"cancel\":\"No\"}}");
            phone.Do("answer Yes");

            // After the confirmed reload, the first back keeps the main page and only the second
            // one leaves the app.
            phone.Do("back");
            Assert.Contains("[MainPage]", phone.Screen);
            phone.Do("back");
            Assert.Contains("[home screen]", phone.Screen);
            // Reopening after leaving goes straight back to the main page, so the sign-in outlives
            // leaving the app.
            phone.Do("open");
            Assert.Contains("[MainPage]", phone.Screen);
        }

        [Fact]
        public void BackButton_OnTheLoginPageLeavesTheApp()
        {
            using var phone = new PhoneSession();

            phone.Do("back");

            Assert.Contains("[home screen]", phone.Screen);
        }

        [Fact]
        public void ScreenChanges_RotationAndKeyboardAreSentToTheWebApp()
        {
            using var phone = new PhoneSession();
            phone.SignIn();
            // The orientation is unlocked first, since a locked screen would not follow the rotate
            // commands.
            phone.Do("js {\"actionType\":\"setOrientation\",\"promiseId\":\"p1\",\"screenRequest\":{\"orientation\":\"any\"}}");

            Assert.Contains("appOnScreenChangeEvent({\"ScreenHeight\":392.72727272727275,\"ScreenWidth\":872.7272727272727,\"DisplayOrientation\":\"landscape\",\"DisplayRotation\":\"rotation90\"})", phone.Do("rotate"));
            // Each rotate turns the display a further 90 degrees: the first gives rotation90 and
            // landscape, the second rotation180 and portrait again.
            Assert.Contains("\"DisplayOrientation\":\"portrait\",\"DisplayRotation\":\"rotation180\"", phone.Do("rotate"));

            Assert.Contains("appOnScreenChangeEvent({\"ScreenHeight\":545.4545454545455,", phone.Do("keyboard show"));
            // The screen line shows the sizes rounded, so a height of 545.4545 shows as 545 and a
            // width of 392.7273 as 393.
            Assert.Contains("[MainPage] 393x545", phone.Screen);
        }

        [Fact]
        public void Connectivity_ChangesAreSentToTheWebApp()
        {
            using var phone = new PhoneSession();
            phone.SignIn();

            Assert.Contains("connectionStatusChangedEvent('none')", phone.Do("net off"));
            Assert.Contains("connectionStatusChangedEvent('internet')", phone.Do("net on"));
        }

        [Fact]
        public void Theme_DarkOsThemeGivesTheDarkDictionaryAndIsReported()
        {
            using var phone = new PhoneSession();
            phone.SignIn();

            phone.Do("theme dark");

            Assert.Contains("[MainPage]", phone.Screen);
            Assert.Contains("\"Theme\":\"dark\"", phone.Do(PhoneSession.WebApplicationLoaded));
            // The dark dictionary is recognised by its login page background colour.
            Assert.Equal(Xamarin.Forms.Color.FromHex("#292D36"), Xamarin.Forms.Application.Current.Resources["LoginPageBackgroundColor"]);
        }

        [Fact]
        public void BundledWebApp_IsServedFromTheAppsOwnFiles()
        {
            // The constructor argument overrides one app setting for this session only.
            using var phone = new PhoneSession("AppSpecificSettings.RunAppFromLocalFiles=true");

            phone.SignIn();

            Assert.Contains("web view: https://offline.webapp.example/ (200 Engage The bundled web app.)", phone.Screen);
        }

        [Fact]
        public void Files_PickedFilesComeBackAsBase64()
        {
            using var phone = new PhoneSession();
            phone.SignIn();
            // A unique name keeps parallel or repeated runs from colliding. The extension is what
            // gives the application/pdf type.
            var file = Path.Combine(Path.GetTempPath(), "report-" + Guid.NewGuid().ToString("N") + ".pdf");
            File.WriteAllText(file, "%PDF-1.4 report");

            phone.Do("call files Attach PDF Images");
            // The words after the title pick the allowed types: PDF gives .pdf and Images gives
            // the four image extensions.
            Assert.Contains("Picker: Attach [.pdf,.jpg,.jpeg,.png,.gif,.bmp]", phone.Screen);
            var output = phone.Do("pick " + file);

            // The size is the length of the text written above, "%PDF-1.4 report": 8 + 1 + 6 = 15
            // bytes.
            Assert.Contains($"files: Success [{Path.GetFileName(file)} application/pdf 15 bytes]", output);
        }

        [Fact]
        public void Images_FromTheLibraryAreScaledAndFromTheCameraTurnedUpright()
        {
            using var phone = new PhoneSession();
            phone.SignIn();
            // 3000x1000 is scaled to a width of 1000, with the height in proportion: 1000 * 1000 /
            // 3000 = 333.3, shown as 333.
            var wide = Image("wide.png", 3000, 1000, SKEncodedImageFormat.Png, 0);
            // EXIF orientation 6 marks a photo turned by 90 degrees, so the 200x100 image must
            // come back upright as 100x200.
            var photo = Image("photo.jpg", 200, 100, SKEncodedImageFormat.Jpeg, 6);

            phone.Do("call library");
            var library = phone.Do("pick " + wide);
            Assert.Contains("library: Success [wide.png image/png", library);
            Assert.Contains(" 1000x333]", library);

            phone.Do("call camera");
            var camera = phone.Do("camera " + photo);
            Assert.Contains("camera: Success [JPEG_", camera);
            Assert.Contains(" image/jpeg ", camera);
            Assert.Contains(" 100x200]", camera);

            phone.Do("deny camera");
            // Once camera permission is denied, the call fails with Forbidden instead of opening
            // the camera.
            Assert.Contains("camera: Forbidden Forbidden: Unable to pick images due to denied Camera permission.", phone.Do("call camera"));
        }

        [Fact]
        public void LocalData_IsStoredReadAndDeletedOnItsOwnPhone()
        {
            // A value stored in an earlier session must not be visible to a new one, so a fresh
            // session starts with nothing stored.
            using (var oldPhone = new PhoneSession())
                oldPhone.Do("call store greeting old phone");
            using var phone = new PhoneSession();
            phone.SignIn();
            Assert.Contains("get: (none)", phone.Do("call get greeting"));

            Assert.Contains("store: True", phone.Do("call store greeting hello there"));
            Assert.Contains("get: hello there", phone.Do("call get greeting"));
            Assert.Contains("delete: True", phone.Do("call delete greeting"));
            Assert.Contains("get: (none)", phone.Do("call get greeting"));
        }

        [Fact]
        public void AppSettings_OpenTheAppsDetailsPage()
        {
            using var phone = new PhoneSession();

            phone.Do("call settings");

            Assert.Contains("Settings: App info for com.example.loop (Engage)", phone.Screen);
        }

        [Fact]
        public void Errors_AreReportedToCrashReporting()
        {
            using var phone = new PhoneSession();
            phone.SignIn();

            // Malformed JSON on the bridge raises a JsonException, which must reach crash
            // reporting rather than stop the app.
            Assert.Contains("crash report: JsonException", phone.Do("js {not json"));
        }

        /// <summary>
        /// An image file of one colour; orientation other than 0 is written as its EXIF tag.
        /// </summary>
        static string Image(string name, int width, int height, SKEncodedImageFormat format, byte orientation)
        {
            using var bitmap = new SKBitmap(width, height);
            bitmap.Erase(SKColors.Teal);
            var bytes = SKImage.FromBitmap(bitmap).Encode(format, 90).ToArray();
            if (orientation != 0)
            {
                var exif = new byte[] { 0xFF, 0xE1, 0x00, 0x22, (byte)'E', (byte)'x', (byte)'i', (byte)'f', 0, 0, (byte)'M', (byte)'M', 0, 0x2A, 0, 0, 0, 8,
                    0, 1, 0x01, 0x12, 0, 3, 0, 0, 0, 1, 0, orientation, 0, 0, 0, 0, 0, 0 };
                // The segment goes in after the first two bytes, the JPEG start-of-image marker.
                // PNG images are only made with orientation 0, so they are never changed here.
                bytes = bytes.Take(2).Concat(exif).Concat(bytes.Skip(2)).ToArray();
            }
            // A new folder per image lets the file keep the exact name that the assertions look
            // for.
            var folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            File.WriteAllBytes(Path.Combine(folder, name), bytes);
            return Path.Combine(folder, name);
        }
    }
}

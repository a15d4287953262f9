/*
 * Receives browser redirects for the loopapp scheme and io.identitymodel.native host, and passes
 * the full redirect URI to whoever subscribes to the static Callbacks event. It then finishes
 * itself and starts MainActivity. Subscribers detach all at once through ClearCallbacks.
 */
using System;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;

namespace Access.Mobile.Platform.Droid.Identity
{
    [Activity(Label="OidcCallbackActivity", NoHistory=true, Exported=true,
         LaunchMode=LaunchMode.SingleTop, ClearTaskOnLaunch=true)]
    [IntentFilter(new [] {Android.Content.Intent.ActionView},
         Categories = new[] {Android.Content.Intent.CategoryDefault, Android.Content.Intent.CategoryBrowsable},
         DataScheme="loopapp",
         DataHost="io.identitymodel.native")]
    public class OidcCallbackActivity : Activity
    {
        public static event Action<string> Callbacks;

        public static void ClearCallbacks()
        {
            Callbacks = null;
        }
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            // With no subscribers the URI is dropped, but the activity still finishes and returns
            // to MainActivity.
            Callbacks?.Invoke(Intent.DataString);
            Finish();

            StartActivity(typeof(MainActivity));
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
        }
    }
}

/*
 * Gives Android code the current activity and context; ChromeCustomTabBrowser starts its custom
 * tab from that activity.
 */
using Android.App;
using Android.Content;
using Android.OS;

namespace Access.Mobile.Platform.Abstractions.Android
{
    public interface ICurrentActivityService
    {
        Activity GetCurrentActivity();
        Context GetCurrentContext();
        void SetCurrentActivity(Activity activity, Bundle bundle);
    }
}

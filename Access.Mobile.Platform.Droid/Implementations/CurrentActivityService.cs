/*
 * Exposes the CurrentActivity plugin singleton behind an injectable service, returning the current
 * activity and application context. SetCurrentActivity hands an activity and its bundle to the
 * plugin's Init.
 */
using System;
using Android.App;
using Android.Content;
using Android.OS;
using Access.Mobile.Platform.Abstractions.Android;
using Plugin.CurrentActivity;

namespace Access.Mobile.Platform.Droid.Implementations
{
    public class CurrentActivityService : ICurrentActivityService
    {
        public Activity GetCurrentActivity()
        {
            return CrossCurrentActivity.Current.Activity;
        }

        public Context GetCurrentContext()
        {
            return CrossCurrentActivity.Current.AppContext;
        }

        public void SetCurrentActivity(Activity activity, Bundle bundle)
        {
            CrossCurrentActivity.Current.Init(activity, bundle);
        }
    }
}

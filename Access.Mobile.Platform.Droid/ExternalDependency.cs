/*
 * Opens this app's page in Android system settings, registered with the Xamarin.Forms
 * DependencyService so shared code can reach it through IExternalAppDependency.
 */
using Access.Mobile.Platform.Droid;
using Access.Mobile.Platform.Extensions;
using Android.Content;
using Android.Gms.Common;
using Android.OS;
using Firebase.Messaging;
using System;
using Xamarin.Forms;

[assembly: Dependency(typeof(ExternalDependency))]
namespace Access.Mobile.Platform.Droid
{
	public class ExternalDependency : IExternalAppDependency
    {
        public void OpenAppSettings()
        {
            var intent = new Intent(global::Android.Provider.Settings.ActionApplicationDetailsSettings, global::Android.Net.Uri.Parse($"package:{(global::Android.App.Application.Context.PackageName)}"));
            // Starting an activity from the application context rather than an Activity requires
            // NewTask, or Android rejects the start.
            intent.AddFlags(ActivityFlags.NewTask);
            global::Android.App.Application.Context.StartActivity(intent);
        }
    }
}

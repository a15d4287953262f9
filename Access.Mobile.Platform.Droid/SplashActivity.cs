/*
 * Launcher activity that immediately starts MainActivity and copies the incoming intent's action,
 * categories, data, extras and flags. Because of this, links opened from the HTTPS hosts in the
 * filter reach the main activity unchanged. NoHistory keeps this activity off the back stack once
 * it hands over. Any failure is reported through the tracking service and then rethrown.
 */
using System;

using Android.App;
using Android.Content;

using Access.Mobile.Platform.Abstractions.Interfaces;
using Access.Mobile.Platform.Helpers;

using Microsoft.Extensions.DependencyInjection;

using Xamarin.Forms.Platform.Android;

namespace Access.Mobile.Platform.Droid
{
    /// <summary>
    /// NoHistory drops this activity from the back stack once MainActivity starts. Listing screen
    /// size and orientation changes means rotation does not recreate it.
    /// </summary>
    [Activity(
        Label = "Engage",
        Icon = "@mipmap/icon",
        RoundIcon = "@mipmap/icon_round",
        Theme = "@style/LaunchTheme",
        MainLauncher = true,
        NoHistory = true,
        ScreenOrientation = Android.Content.PM.ScreenOrientation.FullUser,
        ConfigurationChanges = Android.Content.PM.ConfigChanges.ScreenSize | Android.Content.PM.ConfigChanges.Orientation)
    ]
    [IntentFilter(
        new[] { Android.Content.Intent.ActionView },
        DataScheme = "https",
        DataHosts = new[]
        {
            "media-preprod.example",
            "media-staging.example",
            "media-demo.example",
            "media-live.example"
        },
        AutoVerify = true,
        Categories = new[] { Android.Content.Intent.CategoryBrowsable, Android.Content.Intent.CategoryDefault }
    )]
    public class SplashActivity : FormsAppCompatActivity
    {
        protected override void OnCreate(Android.OS.Bundle savedInstanceState)
        {
            try
            {
                base.OnCreate(savedInstanceState);

                // Each part of the incoming intent is copied only when it is present.
                var startupIntent = new Intent(this, typeof(MainActivity));

                if (Intent.Action != null)
                {
                    startupIntent.SetAction(Intent.Action);
                }

                if (Intent.Categories != null)
                {
                    foreach (var category in Intent.Categories)
                    {
                        startupIntent.AddCategory(category);
                    }
                }

                if (Intent.Data != null)
                {
                    startupIntent.SetData(Intent.Data);
                }

                if (Intent.Extras != null)
                {
                    startupIntent.PutExtras(Intent.Extras);
                }

                // Flags are copied as they are and replace any flags already set on the new
                // intent.
                startupIntent.SetFlags(Intent.Flags);

                StartActivity(startupIntent);
            }
            catch (Exception ex)
            {
                // The error is logged with no extra properties, then rethrown so the launch still
                // fails visibly.
                var appCenterService = App.ServiceProvider.GetService<IAppCenterService>();
                appCenterService.TrackError(ex, null);
                throw;
            }
        }
    }
}

/*
 * Adds the calls the Android activity-result path uses to finish a pending image request with
 * images, a cancellation or an error.
 */
using System;
using System.Threading.Tasks;
using Access.Mobile.Platform.Interfaces;
using AndroidNetUri = Android.Net.Uri;

namespace Access.Mobile.Platform.Droid.Interfaces
{
    public interface IAndroidImageService : IImageService
    {
        Task SetResultAsync(System.Collections.Generic.IEnumerable<AndroidNetUri> uris);

        Task SetResultAsync();

        Task SetCancelledAsync();

        Task SetErrorAsync(string message);
    }
}

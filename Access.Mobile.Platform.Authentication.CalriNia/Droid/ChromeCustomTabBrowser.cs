/*
 * Drives OidcClient's browser step on Android. InvokeAsync creates a new TaskCompletionSource in
 * the shared field, registers a callback that completes it with the redirect URL, and opens the
 * start URL in a custom tab launched for a result from the current activity. The redirect callback
 * and FinaliseTaskCompletionSource both go through Complete, and whichever runs first settles the
 * task. Each call replaces the field, so Complete acts on the source of the most recent
 * InvokeAsync.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Access.Mobile.Platform.Abstractions.Android;
using Access.Mobile.Platform.Authentication.Abstractions.Android;
using Access.Mobile.Platform.Authentication.Abstractions.Interfaces;
using Access.Mobile.Platform.Droid.Helpers;
using AndroidX.Browser.CustomTabs;
using IdentityModel.OidcClient.Browser;

namespace Access.Mobile.Platform.Authentication.CalriNia.Droid
{
    /// <summary>
    /// Runs the sign-in page in a Chrome custom tab. The redirect comes back through
    /// ICallbackService; a tab that returns without one ends the sign-in as cancelled.
    /// </summary>
    [Obsolete("Android only: the sign-in browser for OidcClient on Android.")]
    public class ChromeCustomTabBrowser : IBrowser, IAndroidBrowser
    {
        private readonly ICallbackService _callbackService;
        private readonly ICurrentActivityService _currentActivityService;
        private TaskCompletionSource<BrowserResult> _taskCompletionSource;

        public ChromeCustomTabBrowser(ICallbackService callbackService, ICurrentActivityService currentActivityService)
        {
            _callbackService = callbackService;
            _currentActivityService = currentActivityService;
        }

        public Task<BrowserResult> InvokeAsync(BrowserOptions options, CancellationToken cancellationToken = default)
        {
            // A new source for each call; Complete settles whichever one the field holds at that
            // moment.
            _taskCompletionSource = new TaskCompletionSource<BrowserResult>();

            // This is registered before the tab opens, so a redirect that arrives any time after
            // launch finds a listener.
            _callbackService.AddCallback(url => Complete(new BrowserResult
            {
                ResultType = BrowserResultType.Success,
                Response = url
            }));

            var customTabsIntent = new CustomTabsIntent.Builder().Build();
            customTabsIntent.Intent.SetData(Android.Net.Uri.Parse(options.StartUrl));
            // The ChromeCustomTabBrowser request code lets the activity's result handling
            // recognise this tab's return.
            _currentActivityService.GetCurrentActivity().StartActivityForResult(customTabsIntent.Intent, ActivityRequestCodes.ChromeCustomTabBrowser);

            return _taskCompletionSource.Task;
        }

        public void FinaliseTaskCompletionSource()
        {
            Complete(new BrowserResult { ResultType = BrowserResultType.UserCancel });
        }

        /// <summary>
        /// Only the first outcome counts; the callbacks are cleared either way.
        /// </summary>
        private void Complete(BrowserResult result)
        {
            // Cleared before settling, so no callback outlives the sign-in it was added for.
            _callbackService.ClearCallbacks();
            // The null check covers a return before any InvokeAsync call, when no source exists
            // yet.
            _taskCompletionSource?.TrySetResult(result);
        }
    }
}

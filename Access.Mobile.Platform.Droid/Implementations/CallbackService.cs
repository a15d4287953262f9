/*
 * Exposes OidcCallbackActivity's static callback list through ICallbackService: AddCallback
 * attaches a string handler to that shared member, and ClearCallbacks leaves the clearing to the
 * activity.
 */
using System;
using Access.Mobile.Platform.Authentication.Abstractions.Interfaces;
using Access.Mobile.Platform.Droid.Identity;
using Xamarin.Forms;

[assembly: Dependency(typeof(Access.Mobile.Platform.Droid.Implementations.CallbackService))]

namespace Access.Mobile.Platform.Droid.Implementations
{
    public class CallbackService : ICallbackService
    {
        public void AddCallback(Action<string> callback)
        {
            // Delegates combine here, so adding the same handler twice makes it run twice.
            OidcCallbackActivity.Callbacks += callback;
        }

        public void ClearCallbacks()
        {
            OidcCallbackActivity.ClearCallbacks();
        }
    }
}

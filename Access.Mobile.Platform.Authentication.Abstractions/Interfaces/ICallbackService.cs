using System;

namespace Access.Mobile.Platform.Authentication.Abstractions.Interfaces
{
    /// <summary>
    /// Hands the sign-in redirect URL that comes back into the app to its listeners.
    /// </summary>
    public interface ICallbackService
    {
        void AddCallback(Action<string> callback);
        void ClearCallbacks();
    }
}

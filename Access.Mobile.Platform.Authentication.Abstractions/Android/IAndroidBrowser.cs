namespace Access.Mobile.Platform.Authentication.Abstractions.Android
{
    public interface IAndroidBrowser
    {
        /// <summary>
        /// Called when the browser activity has returned; ends a sign-in that got no redirect.
        /// </summary>
        void FinaliseTaskCompletionSource();
    }
}

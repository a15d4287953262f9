namespace Access.Mobile.Platform.Extensions
{
    /// <summary>
    /// Resolved through Xamarin.Forms DependencyService from the platform project.
    /// </summary>
    public interface IExternalAppDependency
    {
        /// <summary>
        /// Opens the system settings page for this app.
        /// </summary>
        void OpenAppSettings();
    }
}

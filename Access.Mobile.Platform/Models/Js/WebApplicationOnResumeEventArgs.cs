using Access.Mobile.Platform.Abstractions.Enums;

namespace Access.Mobile.Platform.Models.Js
{
    /// <summary>
    /// What the web app is told when the app comes back to the foreground.
    /// </summary>
    public class WebApplicationOnResumeEventArgs
    {
        public Theme Theme { get; set; }
        public Notification Notification { get; set; }
        public string UniversalLink { get; set; }
        public PlatformInfo PlatformInfo { get; set; }
        public ScreenInfo ScreenInfo { get; set; }
        public string ConnectionStatus { get; set; }
        public BiometricSettings BiometricSettings { get; set; }
    }
}

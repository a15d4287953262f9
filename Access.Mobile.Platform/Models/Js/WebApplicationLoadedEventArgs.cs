/*
 * Gathers theme, top-bar padding, a notification, a universal link, platform and screen details,
 * connection status, biometric settings and a PIN flag into one object. It has no JSON name
 * attributes, so its members are serialized under their C# names unless serializer options rename
 * them.
 */
using Access.Mobile.Platform.Abstractions.Enums;

namespace Access.Mobile.Platform.Models.Js
{
    /// <summary>
    /// What the web app is told once it has loaded.
    /// </summary>
    public class WebApplicationLoadedEventArgs
    {
        public Theme Theme { get; set; }
        public int PaddingForTopBar { get; set; }
        public Notification Notification { get; set; }
        public string UniversalLink { get; set; }
        public PlatformInfo PlatformInfo { get; set; }
        public ScreenInfo ScreenInfo { get; set; }
        public string ConnectionStatus { get; set; }
        public BiometricSettings BiometricSettings { get; set; }
        public bool PinSecure { get; set; }
    }
}

/*
 * Two flags sent to the web app: biometrics enabled and biometrics supported.
 */
namespace Access.Mobile.Platform.Models.Js
{
    public class BiometricSettings
    {
        public bool Enabled { get; set; }
        public bool Supported { get; set; }
    }
}

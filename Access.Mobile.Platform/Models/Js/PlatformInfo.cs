/*
 * Three strings sent to the web app: the platform version, the device platform and the device
 * version.
 */
namespace Access.Mobile.Platform.Models.Js
{
    public class PlatformInfo
    {
        public string PlatformVersion { get; set; }
        public string DevicePlatform { get; set; }
        public string DeviceVersion { get; set; }
    }
}

/*
 * Integer request codes that tell apart activity results for custom-tab browsing, library image
 * picks and camera captures.
 */
namespace Access.Mobile.Platform.Droid.Helpers
{
    public static class ActivityRequestCodes
    {
        public static int ChromeCustomTabBrowser = 100;
        public static int GetImageFromLibrary = 200;
        public static int GetImageFromCamera = 300;
    }
}

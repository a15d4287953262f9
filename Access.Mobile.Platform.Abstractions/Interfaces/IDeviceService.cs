/*
 * Device and app facts (version, OS theme, top bar height and orientation), plus registering the
 * device for users; DeviceService implements the registration and leaves the rest abstract.
 */
using System.Threading.Tasks;
using Access.Mobile.Platform.Abstractions.Enums;

namespace Access.Mobile.Platform.Abstractions.Interfaces
{
    public interface IDeviceService
    {
        string GetApplicationVersion();
        Theme GetOperatingSystemTheme();
        Task<Theme> GetOperatingSystemThemeAsync();
        int GetTopBarHeight();
        void LockOrientation(DisplayOrientation orientation);
        void UnlockOrientation();
        DisplayOrientation GetCurrentOrientation();
        Task RegisterDeviceForUsersAsync();
        Task DeregisterDeviceForUsersAsync();
    }
}

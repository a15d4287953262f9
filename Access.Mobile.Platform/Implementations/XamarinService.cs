/*
 * Wraps static Xamarin.Essentials and Xamarin.Forms APIs behind an instance interface: app and
 * device information, display metrics, file picking and permissions, file-system helpers, browser
 * launching and haptics. Essentials enums are mapped to the app's own enums, by explicit
 * comparison for platform and idiom and by integer cast for orientation and rotation. Picked
 * FileResult values can be turned into base64 text with ConvertFileResultToBase64StringAsync.
 * WriteBase64ToDiskAsync writes base64 text back to a file. The class keeps no state of its own.
 */
using Access.Mobile.Platform.Abstractions.Enums;
using Access.Mobile.Platform.Interfaces;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using DeviceIdiom = Access.Mobile.Platform.Abstractions.Enums.DeviceIdiom;
using DevicePlatform = Access.Mobile.Platform.Abstractions.Enums.DevicePlatform;
using DisplayOrientation = Access.Mobile.Platform.Abstractions.Enums.DisplayOrientation;
using DisplayRotation = Access.Mobile.Platform.Abstractions.Enums.DisplayRotation;

namespace Access.Mobile.Platform.Implementations
{
    public class XamarinService : IXamarinService
    {
        public string GetApplicationVersion()
        {
            return AppInfo.VersionString;
        }

        public string GetAppBuildString()
        {
            return AppInfo.BuildString;
        }

        public string GetDeviceManufacturer()
        {
            return DeviceInfo.Manufacturer;
        }

        public string GetDeviceModel()
        {
            return DeviceInfo.Model;
        }

        public string GetDeviceName()
        {
            return DeviceInfo.Name;
        }

        /// <summary>
        /// Any platform other than iOS or Android, such as UWP or macOS, maps to Unknown.
        /// </summary>
        public DevicePlatform GetDevicePlatform()
        {
            if (DeviceInfo.Platform == Xamarin.Essentials.DevicePlatform.iOS)
                return DevicePlatform.iOS;
            else if (DeviceInfo.Platform == Xamarin.Essentials.DevicePlatform.Android)
                return DevicePlatform.Android;

            return DevicePlatform.Unknown;
        }

        /// <summary>
        /// Desktop, TV, Watch and any other idiom map to Unknown.
        /// </summary>
        public DeviceIdiom GetDeviceIdiom()
        {
            if (DeviceInfo.Idiom == Xamarin.Essentials.DeviceIdiom.Phone)
                return DeviceIdiom.Phone;
            else if (DeviceInfo.Idiom == Xamarin.Essentials.DeviceIdiom.Tablet)
                return DeviceIdiom.Tablet;

            return DeviceIdiom.Unknown;
        }

        public string GetDeviceVersion()
        {
            return DeviceInfo.VersionString;
        }

        /// <summary>
        /// Reports the page in device-independent units; Forms reports -1 before the page has been
        /// laid out. A null Application.Current or MainPage throws.
        /// </summary>
        public double GetMainPageHeight()
        {
            return Application.Current.MainPage.Height;
        }

        public double GetMainPageWidth()
        {
            return Application.Current.MainPage.Width;
        }

        public double GetScreenDensity()
        {
            return DeviceDisplay.MainDisplayInfo.Density;
        }

        /// <summary>
        /// Pixels, not layout units: divide by GetScreenDensity to convert, for example 1080 px at
        /// density 3 gives 360 units.
        /// </summary>
        public double GetScreenHeightInPx()
        {
            return DeviceDisplay.MainDisplayInfo.Height;
        }

        public double GetScreenWidthInPx()
        {
            return DeviceDisplay.MainDisplayInfo.Width;
        }

        public DisplayOrientation GetDisplayOrientation()
        {
            // The cast copies the numeric value without checking names, so it relies on the app's
            // enum using the same underlying values as the Essentials enum.
            return (DisplayOrientation)DeviceDisplay.MainDisplayInfo.Orientation;
        }

        public DisplayRotation GetDisplayRotation()
        {
            return (DisplayRotation)DeviceDisplay.MainDisplayInfo.Rotation;
        }

        public async Task<IList<FileResult>> PickMultipleFilesAsync(string title, IEnumerable<string> fileExtensions)
        {
            try
            {
                var customFileType = new FilePickerFileType(
                    new Dictionary<Xamarin.Essentials.DevicePlatform, IEnumerable<string>>
                    {
                        { Xamarin.Essentials.DevicePlatform.iOS, fileExtensions },
                        { Xamarin.Essentials.DevicePlatform.Android, fileExtensions }
                    });

                var pickerOptions = new PickOptions
                {
                    PickerTitle = title,
                    FileTypes = customFileType
                };

                // If the picker yields null, as on cancel, ?. passes it through, so callers get
                // null rather than an empty list.
                return (await FilePicker.PickMultipleAsync(pickerOptions))?.ToList();
            }
            catch
            {
                // A bare throw rethrows the original exception with its stack trace, so picker
                // errors reach the caller unchanged.
                throw;
            }
        }

        public async Task<Tuple<bool, string>> VerifyStorageReadPermissionsAsync()
        {
            // Only Android versions below 13 are checked. Android 12 goes through the check, while
            // Android 13 and iOS return success without asking.
            if (DeviceInfo.Platform == Xamarin.Essentials.DevicePlatform.Android && DeviceInfo.Version.Major < 13)
            {
                var status = await Permissions.CheckStatusAsync<Permissions.StorageRead>();
                // The user is prompted only when the current status is not already Granted.
                if (status != PermissionStatus.Granted)
                    status = await Permissions.RequestAsync<Permissions.StorageRead>();

                if (status != PermissionStatus.Granted)
                    return new Tuple<bool, string>(false, "Unable to pick files from the file system due to denied Read permission.");
            }

            return new Tuple<bool, string>(true, null);
        }

        public async Task<string> ConvertFileResultToBase64StringAsync(FileResult file)
        {
            byte[] bytes;
            // The whole file is buffered in memory, and base64 adds about a third: a 3 MB file
            // becomes a string of about 4 million characters.
            using (var stream = await file.OpenReadAsync())
            using (var memoryStream = new MemoryStream())
            {
                stream.CopyTo(memoryStream);
                bytes = memoryStream.ToArray();
            }

            return Convert.ToBase64String(bytes);
        }

        public string GetMyDocumentPath()
        {
            return Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);
        }

        public void RemoveDirectoryWhenExists(string path)
        {
            // The recursive delete removes all contents; a missing path is a no-op rather than an
            // error.
            if (Directory.Exists(path))
                Directory.Delete(path, true);
        }

        public void CreateDirectory(string path)
        {
            // Creates any missing parent directories and does nothing if the directory already
            // exists.
            Directory.CreateDirectory(path);
        }

        public async Task WriteBase64ToDiskAsync(string path, string data)
        {
            // Invalid base64 throws FormatException before any file is touched; otherwise an
            // existing file at path is overwritten.
            await File.WriteAllBytesAsync(path, Convert.FromBase64String(data));
        }

        public async Task OpenBrowserLinkInOverlayAsync(string url)
        {
            // SystemPreferred opens the page in an in-app browser view where the platform offers
            // one.
            await Browser.OpenAsync(url, BrowserLaunchMode.SystemPreferred);
        }

        public async Task OpenBrowserLinkInExternalWindowAsync(string url)
        {
            // External hands the URL to the device's default browser app, outside this app.
            await Browser.OpenAsync(url, BrowserLaunchMode.External);
        }

        public void PerformHapticFeedback(HapticFeedbackType feedbackType)
        {
            HapticFeedback.Perform(feedbackType);
        }
    }
}

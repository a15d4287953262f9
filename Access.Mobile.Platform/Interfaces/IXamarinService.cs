/*
 * Contract wrapping device and platform services: screen and page sizes with density, device and
 * app identity, and orientation and rotation. It also covers file picking, base64 conversion and
 * disk writes, directory handling, browser opening and haptic feedback.
 */
using Access.Mobile.Platform.Abstractions.Enums;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Access.Mobile.Platform.Interfaces
{
    public interface IXamarinService
    {
        double GetMainPageWidth();
        double GetMainPageHeight();
        double GetScreenWidthInPx();
        double GetScreenHeightInPx();
        double GetScreenDensity();

        string GetDeviceModel();
        string GetDeviceManufacturer();
        string GetDeviceName();
        string GetDeviceVersion();
        DevicePlatform GetDevicePlatform();
        DeviceIdiom GetDeviceIdiom();
        string GetApplicationVersion();
        string GetAppBuildString();

        DisplayOrientation GetDisplayOrientation();
        DisplayRotation GetDisplayRotation();

        Task<IList<Xamarin.Essentials.FileResult>> PickMultipleFilesAsync(string title, IEnumerable<string> fileExtensions);
        /// <summary>
        /// The tuple pairs whether read permission is granted with a string.
        /// </summary>
        Task<Tuple<bool, string>> VerifyStorageReadPermissionsAsync();
        Task<string> ConvertFileResultToBase64StringAsync(Xamarin.Essentials.FileResult file);
        string GetMyDocumentPath();
        void RemoveDirectoryWhenExists(string path);
        void CreateDirectory(string path);
        /// <summary>
        /// Writes base64 data to the given path; together with CreateDirectory and
        /// RemoveDirectoryWhenExists it supports saving files below GetMyDocumentPath.
        /// </summary>
        Task WriteBase64ToDiskAsync(string path, string data);

        Task OpenBrowserLinkInOverlayAsync(string url);
        Task OpenBrowserLinkInExternalWindowAsync(string url);
        void PerformHapticFeedback(Xamarin.Essentials.HapticFeedbackType feedbackType);
    }
}

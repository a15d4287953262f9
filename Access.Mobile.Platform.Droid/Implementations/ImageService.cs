/*
 * Takes a photo with the camera or lets the user pick images from the device, and returns each
 * image downscaled, turned upright from its EXIF orientation and base64-encoded. The two public
 * Get methods check hardware and permissions, start another activity for its result, then wait on
 * a TaskCompletionSource. The activity-result path ends that wait through SetResultAsync,
 * SetCancelledAsync or SetErrorAsync. The pending completion source, the request and the camera's
 * temp file path live in fields between those calls, so a new request replaces the state of an
 * earlier one.
 */
using Access.Mobile.Platform.Abstractions.Android;
using Access.Mobile.Platform.Abstractions.Interfaces;
using Access.Mobile.Platform.Abstractions.Models;
using Access.Mobile.Platform.Droid.Helpers;
using Access.Mobile.Platform.Droid.Interfaces;
using Access.Mobile.Platform.Enums;
using Access.Mobile.Platform.Helpers;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Android.Content;
using Android.Database;
using Android.Graphics;
using Android.Media;
using Android.Provider;
using Android.Webkit;
using Xamarin.Essentials;
using AndroidNetUri = Android.Net.Uri;
using Path = System.IO.Path;
using JavaNetURLEncoder = Java.Net.URLEncoder;
using AndroidX.Core.Content;
using ContentProviderFlags = Android.Content.ActivityFlags;
using PermissionException = Xamarin.Essentials.PermissionException;
using Access.Mobile.Platform.Models;
using Access.Mobile.Platform.Models.Js;

[assembly: Xamarin.Forms.Dependency(typeof(Access.Mobile.Platform.Droid.Implementations.ImageService))]
namespace Access.Mobile.Platform.Droid.Implementations
{
    public class ImageService : IAndroidImageService
    {
        /// <summary>
        /// Completed by one of the Set methods. TrySet* means only the first completion counts and
        /// later ones are ignored. It is replaced on each request that starts an activity.
        /// </summary>
        TaskCompletionSource<ShareFileResult> taskCompletionSource;
        /// <summary>
        /// The current request. The decode methods read MaxSize for downsampling and Compression
        /// for JPEG quality from it.
        /// </summary>
        ShareFileRequest _fileRequest;
        /// <summary>
        /// Absolute path of the file the camera writes to. CreateImageFile sets it, and it is
        /// cleared once the image has been read and the file deleted.
        /// </summary>
        private string _tempCameraFileUri;

        private readonly ICurrentActivityService _currentActivityService;
        private readonly IAppCenterService _appCenterService;

        public ImageService(
            ICurrentActivityService currentActivityService,
            IAppCenterService appCenterService)
        {
            _currentActivityService = currentActivityService;
            _appCenterService = appCenterService;
        }

        /// <summary>
        /// Opens the camera and waits for the photo. The wait ends only when one of the Set methods
        /// completes it.
        /// </summary>
        public async Task<ShareFileResult> GetImageFromCameraAsync(ShareFileRequest fileRequest)
        {
            try
            {
                _fileRequest = fileRequest;
                var result = await CaptureMediaAsync("image/*");

                // NotSupported and Forbidden come back as they are. Success only means the camera
                // activity was started, so the photo has yet to arrive.
                if (result.Status != ResultStatus.Success)
                {
                    return result;
                }

                // The wait begins after the activity starts. If a Set method reports an exception,
                // awaiting rethrows it here and the catch below turns it into an Error result.
                taskCompletionSource = new TaskCompletionSource<ShareFileResult>();
                return await taskCompletionSource.Task;
            }
            catch (Exception e)
            {
                // Failures are logged and returned as an Error result carrying the exception
                // message rather than thrown.
                _appCenterService.TrackError(e);
                return new ShareFileResult()
                {
                    Status = ResultStatus.Error,
                    Error = new JsApiErrorResponse()
                    {
                        Type = "Error",
                        Message = e.Message
                    }
                };
            }
        }

        /// <summary>
        /// Opens the system picker for one or more images and waits for a Set method to complete
        /// the result.
        /// </summary>
        public async Task<ShareFileResult> GetImageFromLibraryAsync(ShareFileRequest fileRequest)
        {
            try
            {
                _fileRequest = fileRequest;
                var result = await PickMediaAsync("image/*");

                // As with the camera, Success only means the picker was opened. The chosen URIs
                // arrive later through SetResultAsync(uris).
                if (result.Status != ResultStatus.Success)
                {
                    return result;
                }

                taskCompletionSource = new TaskCompletionSource<ShareFileResult>();
                return await taskCompletionSource.Task;
            }
            catch (Exception e)
            {
                _appCenterService.TrackError(e);
                return new ShareFileResult()
                {
                    Status = ResultStatus.Error,
                    Error = new JsApiErrorResponse()
                    {
                        Type = "Error",
                        Message = e.Message
                    }
                };
            }
        }

        /// <summary>
        /// Completes a library pick. Each returned URI is scaled in order, and one failing image
        /// fails the whole batch through TrySetException. An empty sequence still completes with
        /// Success and an empty list.
        /// </summary>
        public async Task SetResultAsync(IEnumerable<Android.Net.Uri> uris)
        {
            try
            {
                var sharedFiles = new List<SharedFile>();
                foreach (var uri in uris)
                {
                    var image = await GetScaledImageFromUriAsync(uri);
                    sharedFiles.Add(image);
                }

                taskCompletionSource.TrySetResult(new ShareFileResult()
                {
                    Status = ResultStatus.Success,
                    Data = sharedFiles
                });
            }
            catch (Exception e)
            {
                taskCompletionSource.TrySetException(e);
            }
        }

        /// <summary>
        /// Completes a camera capture from the file at _tempCameraFileUri. When the file cannot be
        /// decoded, the wait completes with a null result instead of a ShareFileResult.
        /// </summary>
        public async Task SetResultAsync()
        {
            try
            {
                var result = await GetScaledImageFromFileAsync();
                if (result == null)
                {
                    taskCompletionSource.TrySetResult(null);
                    return;
                }

                taskCompletionSource.TrySetResult(new ShareFileResult()
                {
                    Status = ResultStatus.Success,
                    Data = new List<SharedFile>() { result }
                });
            }
            catch (Exception e)
            {
                taskCompletionSource.TrySetException(e);
            }
        }

        /// <summary>
        /// Marked async with nothing awaited, so it runs synchronously. The waiting Get method
        /// receives a Cancelled status with no error.
        /// </summary>
        public async Task SetCancelledAsync()
        {
            taskCompletionSource.TrySetResult(new ShareFileResult()
            {
                Status = ResultStatus.Cancelled
            });
        }

        /// <summary>
        /// The message arrives as an Error result, not an exception, so the TrackError call in the
        /// Get methods is not reached.
        /// </summary>
        public async Task SetErrorAsync(string message)
        {
            taskCompletionSource.TrySetResult(new ShareFileResult()
            {
                Status = ResultStatus.Error,
                Error = new JsApiErrorResponse()
                {
                    Type = "Error",
                    Message = message
                }
            });
        }

        async Task<ShareFileResult> CaptureMediaAsync(string mediaType)
        {
            // The hardware is checked before any permission prompt. A device with neither a back
            // nor a front camera gets NotSupported without being asked for anything.
            var hasCamera = _currentActivityService.GetCurrentContext().PackageManager.HasSystemFeature("android.hardware.camera") 
                || _currentActivityService.GetCurrentContext().PackageManager.HasSystemFeature("android.hardware.camera.front");
            
            if (!hasCamera)
            {
                return new ShareFileResult()
                {
                    Status = ResultStatus.NotSupported,
                    Error = new JsApiErrorResponse()
                    {
                        Type = "BadRequest",
                        Message = "Selected source type is not available on this device."
                    }
                };
            }

            var permissionResult = await VerifyPermissionsAsync(mediaType);
            if (!permissionResult.Item1)
            {
                return new ShareFileResult()
                {
                    Status = ResultStatus.Forbidden,
                    Error = new JsApiErrorResponse()
                    {
                        Type = "Forbidden",
                        Message = permissionResult.Item2
                    }
                };
            }

            // CreateImageFile makes the file for the full-size photo and records its path, and
            // GetUriForFile turns it into a content URI. The authority must match a FileProvider
            // declared for the app, or GetUriForFile throws.
            var photoFile = CreateImageFile();
            var photoURI = AndroidX.Core.Content.FileProvider.GetUriForFile(
                _currentActivityService.GetCurrentContext(), 
                AppConstants.AppSpecificSettings.PackageName + ".fileprovider", 
                photoFile);

            var cameraIntent = new Intent(MediaStore.ActionImageCapture);
            // ExtraOutput makes the camera app save into that file. The read and write grants let
            // it use the content URI, which it could not open otherwise.
            cameraIntent.PutExtra(MediaStore.ExtraOutput, photoURI);
            cameraIntent.AddFlags(ActivityFlags.GrantReadUriPermission);
            cameraIntent.AddFlags(ActivityFlags.GrantWriteUriPermission);

            // Android returns this request code with the activity result, and that is how a camera
            // result is told apart from a library one.
            _currentActivityService.GetCurrentActivity().StartActivityForResult(cameraIntent, ActivityRequestCodes.GetImageFromCamera);
            
            return new ShareFileResult()
            {
                Status = ResultStatus.Success
            };
        }

        async Task<ShareFileResult> PickMediaAsync(string mediaType)
        {
            // request permissions
            var permissionResult = await VerifyPermissionsAsync(mediaType, true);
            if (!permissionResult.Item1)
            {
                return new ShareFileResult()
                {
                    Status = ResultStatus.Forbidden,
                    Error = new JsApiErrorResponse()
                    {
                        Type = "Forbidden",
                        Message = permissionResult.Item2
                    }
                };
            }

            var imageIntent = new Intent();
            imageIntent.SetType(mediaType);
            // ExtraAllowMultiple lets the user choose several items, which is why the result path
            // takes a sequence of URIs.
            imageIntent.PutExtra(Intent.ExtraAllowMultiple, true);
            imageIntent.SetAction(Intent.ActionGetContent);
            _currentActivityService.GetCurrentActivity().StartActivityForResult(imageIntent, ActivityRequestCodes.GetImageFromLibrary);

            return new ShareFileResult()
            {
                Status = ResultStatus.Success
            };
        }

        async Task<Tuple<bool, string>> VerifyPermissionsAsync(string mediaType, bool pickFromPhotoLibrary = false)
        {
            if (pickFromPhotoLibrary)
            {
                // for photo library on iOS/Android
                var photoPermission = await Permissions.CheckStatusAsync<Permissions.Photos>();
                if (photoPermission != PermissionStatus.Granted)
                {
                    photoPermission = await Permissions.RequestAsync<Permissions.Photos>();
                }

                if (photoPermission != PermissionStatus.Granted)
                {
                    return new Tuple<bool, string>(false, "Unable to pick images due to denied Photos permission.");
                }

                if (DeviceInfo.Platform == DevicePlatform.Android && DeviceInfo.Version.Major < 13)
                {
                    // for read-only
                    var readStoragePermission = await Permissions.CheckStatusAsync<Permissions.StorageRead>();
                    if (readStoragePermission != PermissionStatus.Granted)
                    {
                        readStoragePermission = await Permissions.RequestAsync<Permissions.StorageRead>();
                    }

                    if (readStoragePermission != PermissionStatus.Granted)
                    {
                        return new Tuple<bool, string>(false, "Unable to pick images due to denied Storage Read permission.");
                    }
                }

                return new Tuple<bool, string>(true, null);
            }
            else
            {
                // for taking photos on Android
                var cameraPermission = await Permissions.CheckStatusAsync<Permissions.Camera>();
                if (cameraPermission != PermissionStatus.Granted)
                {
                    cameraPermission = await Permissions.RequestAsync<Permissions.Camera>();
                }

                if (cameraPermission != PermissionStatus.Granted)
                {
                    return new Tuple<bool, string>(false, "Unable to pick images due to denied Camera permission.");
                }

                if (DeviceInfo.Platform == DevicePlatform.Android && DeviceInfo.Version.Major < 13)
                {
                    // write
                    var writeStoragePermission = await Permissions.CheckStatusAsync<Permissions.StorageWrite>();
                    if (writeStoragePermission != PermissionStatus.Granted)
                    {
                        writeStoragePermission = await Permissions.RequestAsync<Permissions.StorageWrite>();
                    }

                    if (writeStoragePermission != PermissionStatus.Granted)
                    {
                        return new Tuple<bool, string>(false, "Unable to capture images due to denied Storage Write permission.");
                    }

                    // read
                    var readStoragePermission = await Permissions.CheckStatusAsync<Permissions.StorageRead>();
                    if (readStoragePermission != PermissionStatus.Granted)
                    {
                        readStoragePermission = await Permissions.RequestAsync<Permissions.StorageRead>();
                    }

                    if (readStoragePermission != PermissionStatus.Granted)
                    {
                        return new Tuple<bool, string>(false, "Unable to pick images due to denied Storage Read permission.");
                    }
                }

                // for video only on Android
                if (mediaType.Equals("video/*"))
                {
                    // for taking videos on Android
                    var microphonePermission = await Permissions.CheckStatusAsync<Permissions.Microphone>();
                    if (microphonePermission != PermissionStatus.Granted)
                    {
                        microphonePermission = await Permissions.RequestAsync<Permissions.Microphone>();
                    }

                    if (microphonePermission != PermissionStatus.Granted)
                    {
                        return new Tuple<bool, string>(false, "Unable to record video due to denied Microphone permissions.");
                    }
                }

                return new Tuple<bool, string>(true, null);
            }
        }

        /// <summary>
        /// Reads one picked image through the content resolver, decodes it twice (bounds, then
        /// downsampled pixels), rotates it upright and re-encodes it to base64.
        /// </summary>
        async Task<SharedFile> GetScaledImageFromUriAsync(AndroidNetUri uri)
        {
            // The resolver's stream may not seek, so it is read into memory, which the decode
            // passes and the orientation check rewind; the resolver's stream is then closed.
            var stream = new MemoryStream();
            using (var inputStream = _currentActivityService.GetCurrentContext().ContentResolver.OpenInputStream(uri))
            {
                await inputStream.CopyToAsync(stream);
            }
            stream.Seek(0, SeekOrigin.Begin);

            var bitmapOptions = new BitmapFactory.Options
            {
                InJustDecodeBounds = true
            };

            await BitmapFactory.DecodeStreamAsync(stream, null, bitmapOptions);

            // The sample size is the larger of the two side-to-MaxSize ratios, rounded and at
            // least 1. For example, 4000×3000 with MaxSize 1000 gives ratios 4 and 3, so the scale
            // is 4. Math.Round rounds halves to even, so a ratio of 2.5 gives 2.
            var widthScale = Math.Max(1, Math.Round((double)bitmapOptions.OutWidth / _fileRequest.MaxSize));
            var heightScale = Math.Max(1, Math.Round((double)bitmapOptions.OutHeight / _fileRequest.MaxSize));

            var scale = (int)Math.Max(1, Math.Max(widthScale, heightScale));
            bitmapOptions.InJustDecodeBounds = false;
            bitmapOptions.InSampleSize = scale;

            // The bounds pass consumed the stream, so it is rewound before decoding again.
            stream.Seek(0, SeekOrigin.Begin);
            Bitmap bitmap = await BitmapFactory.DecodeStreamAsync(stream, null, bitmapOptions);
            Orientation orientation = CheckOrientation(stream);
            // RotateBitmap may recycle the decoded bitmap and return a new one, so only the
            // returned reference is used from here on.
            bitmap = RotateBitmap(bitmap, orientation);

            // The resolver's MIME type picks the output format. It is reported unchanged as
            // MimeType, whatever format the bytes are re-encoded to.
            var type = _currentActivityService.GetCurrentContext().ContentResolver.GetType(uri);

            using (var memoryStream = new MemoryStream())
            {

                // Types containing "png" stay PNG at quality 100, and everything else becomes
                // JPEG. A Compression of 0.5 gives quality 50, and the int cast truncates any
                // fraction.
                if (!string.IsNullOrEmpty(type) && type.Contains("png", StringComparison.OrdinalIgnoreCase))
                {
                    await bitmap.CompressAsync(Bitmap.CompressFormat.Png, 100, memoryStream);
                }
                else
                {
                    await bitmap.CompressAsync(Bitmap.CompressFormat.Jpeg, (int)(_fileRequest.Compression * 100), memoryStream);
                }

                string imageData = Convert.ToBase64String(memoryStream.ToArray());
                // The pixel memory is freed as soon as the encoded bytes have been copied out.
                bitmap.Recycle();

                return new SharedFile()
                {
                    Data = imageData,
                    FileName = GetFileName(uri, type),
                    MimeType = type
                };
            }
        }

        /// <summary>
        /// Uses the same two-pass scaling as the URI version, but decodes straight from the
        /// camera's temp file path, so no buffering is needed.
        /// </summary>
        async Task<SharedFile> GetScaledImageFromFileAsync()
        {
            var bitmapOptions = new BitmapFactory.Options
            {
                InJustDecodeBounds = true
            };

            await BitmapFactory.DecodeFileAsync(_tempCameraFileUri, bitmapOptions);

            var widthScale = Math.Max(1, Math.Round((double)bitmapOptions.OutWidth / _fileRequest.MaxSize));
            var heightScale = Math.Max(1, Math.Round((double)bitmapOptions.OutHeight / _fileRequest.MaxSize));

            var scale = (int)Math.Max(1, Math.Max(widthScale, heightScale));
            bitmapOptions.InJustDecodeBounds = false;
            bitmapOptions.InSampleSize = scale;

            Bitmap bitmap = await BitmapFactory.DecodeFileAsync(_tempCameraFileUri, bitmapOptions);
            // A null bitmap means the file could not be decoded, for instance when it is empty.
            // The null goes up to SetResultAsync.
            if (bitmap == null)
            {
                return null;
            }

            Orientation orientation = CheckOrientation(_tempCameraFileUri);
            bitmap = RotateBitmap(bitmap, orientation);

            using (var memoryStream = new MemoryStream())
            {
                // Camera output is always JPEG, which matches the .jpeg temp file and the fixed
                // MimeType below.
                await bitmap.CompressAsync(Bitmap.CompressFormat.Jpeg, (int)(_fileRequest.Compression * 100), memoryStream);

                string imageData = Convert.ToBase64String(memoryStream.ToArray());
                bitmap.Recycle();

                var result = new SharedFile()
                {
                    Data = imageData,
                    FileName = Path.GetFileName(_tempCameraFileUri),
                    MimeType = "image/jpeg"
                };

                // The temp file is removed and the path cleared only after the bytes are encoded,
                // so a later capture starts from a new file.
                if (File.Exists(_tempCameraFileUri))
                {
                    File.Delete(_tempCameraFileUri);
                }
                _tempCameraFileUri = null;

                return result;
            }
        }

        Orientation CheckOrientation(System.IO.Stream stream)
        {
            stream.Seek(0, SeekOrigin.Begin);
            var exifInterface = new ExifInterface(stream);
            // An image with no EXIF orientation reads as Undefined, and RotateBitmap leaves that
            // unchanged.
            return (Orientation)exifInterface.GetAttributeInt(ExifInterface.TagOrientation, (int)Orientation.Undefined);
        }

        Orientation CheckOrientation(string fileName)
        {
            var exifInterface = new ExifInterface(fileName);
            return (Orientation)exifInterface.GetAttributeInt(ExifInterface.TagOrientation, (int)Orientation.Undefined);
        }

        /// <summary>
        /// Maps the EXIF orientation to an angle. Normal and Undefined return the input untouched,
        /// and Rotate90, Rotate180 and Rotate270 give 90, 180 and 270. Flip and transpose values
        /// match no case and keep angle 0, so they still produce an unrotated copy.
        /// </summary>
        Bitmap RotateBitmap(Bitmap bitmap, Orientation orientation)
        {
            if (orientation == Orientation.Normal || orientation == Orientation.Undefined)
            {
                return bitmap;
            }

            int rotationAngle = 0;
            switch (orientation)
            {
                case Orientation.Rotate90:
                    rotationAngle = 90;
                    break;
                case Orientation.Rotate180:
                    rotationAngle = 180;
                    break;
                case Orientation.Rotate270:
                    rotationAngle = 270;
                    break;
            }
            Matrix matrix = new Matrix();
            matrix.PostRotate(rotationAngle);
            // Builds a new bitmap through the matrix, with width and height swapping for 90 and
            // 270, and the filter flag smooths the resampling. The input is recycled, so callers
            // must use only the returned bitmap.
            var rotatedBitmap = Bitmap.CreateBitmap(bitmap, 0, 0, bitmap.Width, bitmap.Height, matrix, true);
            bitmap.Recycle();

            return rotatedBitmap;
        }

        /// <summary>
        /// Asks the content resolver for the item's display name. Any failure, such as a null
        /// cursor, no DisplayName column or an empty result, falls back to a name built from the
        /// current UTC time in the form JPEG_yyyyMMdd_HHmmss_.jpeg, or PNG_…_.png when the type
        /// mentions png.
        /// </summary>
        string GetFileName(AndroidNetUri uri, string type)
        {
            ICursor cursor = null;
            try
            {
                cursor = _currentActivityService.GetCurrentContext().ContentResolver.Query(uri, null, null, null);
                int nameIndex = cursor.GetColumnIndex(IOpenableColumns.DisplayName);
                cursor.MoveToFirst();
                string documentName = cursor.GetString(nameIndex);
                cursor.Close();

                return documentName;
            }
            catch (Exception)
            {
                cursor?.Close();
                try
                {
                    string fileName = "";

                    if (!string.IsNullOrEmpty(type) && type.Contains("png", StringComparison.OrdinalIgnoreCase))
                    {
                        fileName = "PNG_" + DateTime.UtcNow.ToString("yyyyMMdd_HHmmss") + "_.png";
                    }
                    else
                    {
                        fileName = "JPEG_" + DateTime.UtcNow.ToString("yyyyMMdd_HHmmss") + "_.jpeg";
                    }

                    return fileName;
                }
                catch
                {
                    return "JPEG_" + DateTime.UtcNow.ToString("yyyyMMdd_HHmmss") + "_.jpeg";
                }
            }
        }

        /// <summary>
        /// Creates the camera's target file in the app's external Pictures directory.
        /// CreateTempFile inserts a unique part between prefix and suffix, so two captures in the
        /// same second don't collide. The path is kept for GetScaledImageFromFileAsync.
        /// </summary>
        private Java.IO.File CreateImageFile()
        {
            var imageFileName = "JPEG_" + DateTime.UtcNow.ToString("yyyyMMdd_HHmmss") + "_";
            Java.IO.File storageDir = _currentActivityService.GetCurrentContext().GetExternalFilesDir(global::Android.OS.Environment.DirectoryPictures);
            Java.IO.File image = Java.IO.File.CreateTempFile(
                imageFileName,  /* prefix */
                ".jpeg",         /* suffix */
                storageDir      /* directory */
            );

            _tempCameraFileUri = image.AbsolutePath;
            return image;
        }
    }
}

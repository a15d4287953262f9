/*
 * Contract for obtaining an image from either the camera or the photo library, each driven by a
 * ShareFileRequest.
 */
using System.Threading.Tasks;
using Access.Mobile.Platform.Models;
using Access.Mobile.Platform.Models.Js;

namespace Access.Mobile.Platform.Interfaces
{
    public interface IImageService
    {
        Task<ShareFileResult> GetImageFromCameraAsync(ShareFileRequest fileRequest);
        Task<ShareFileResult> GetImageFromLibraryAsync(ShareFileRequest fileRequest);
    }
}

/*
 * Android override of the shared file service's open step: it hands a file on disk to another app
 * through the Essentials launcher, then deletes the local file.
 */
using Access.Mobile.Platform.Abstractions.Interfaces;
using Access.Mobile.Platform.Implementations;
using Access.Mobile.Platform.Interfaces;
using System.IO;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;

[assembly: Dependency(typeof(Access.Mobile.Platform.Droid.Implementations.FileService))]
namespace Access.Mobile.Platform.Droid.Implementations
{
	public class FileService : Access.Mobile.Platform.Implementations.FileService
    {
        public FileService(IAppCenterService appCenterService, IXamarinService xamarinService) : base(appCenterService, xamarinService)
        {
        }

        protected override async Task PlatformOpenFileAsync(string filePath, string contentType)
        {
            try
            {
                // The chooser title is the fixed text "filename", not the file's name. If
                // OpenAsync throws, the delete is skipped and the file stays.
                await Launcher.OpenAsync(new OpenFileRequest("filename", new ReadOnlyFile(filePath, contentType)));
                // The launcher hands the viewing app a shared copy, so this app's file can go
                // once OpenAsync returns.
                File.Delete(filePath);
            }
            catch
            {
                throw;
            }
        }
    }
}

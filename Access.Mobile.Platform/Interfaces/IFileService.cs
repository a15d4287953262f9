/*
 * Contract for picking files of the given FileType categories under a title, and for opening a
 * document described by a DocumentRequest.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Access.Mobile.Platform.Enums;
using Access.Mobile.Platform.Models;
using Access.Mobile.Platform.Models.Js;

namespace Access.Mobile.Platform.Interfaces
{
    public interface IFileService
    {
        Task<ShareFileResult> GetFilesAsync(string title, IEnumerable<FileType> fileTypes);
        Task OpenFileAsync(DocumentRequest documentRequest);
    }
}

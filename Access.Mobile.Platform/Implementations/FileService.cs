/*
 * Turns files the user picks into base64 payloads for the web app, and writes base64 documents
 * from the web app to disk before a subclass opens them. GetFilesAsync checks read permission,
 * maps the requested file types to one de-duplicated extension list for the picker, and converts
 * each pick. Any exception inside it is tracked and returned as an Error result instead of being
 * thrown. OpenFileAsync reuses one folder under the documents path, deleting and recreating it on
 * each call, so only the latest document stays there. Subclasses supply PlatformOpenFileAsync,
 * which gets the written path and the MIME type.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Access.Mobile.Platform.Abstractions.Interfaces;
using Access.Mobile.Platform.Abstractions.Models;
using Access.Mobile.Platform.Enums;
using Access.Mobile.Platform.Interfaces;
using Access.Mobile.Platform.Models;
using Access.Mobile.Platform.Models.Js;

namespace Access.Mobile.Platform.Implementations
{
    /// <summary>
    /// Picks files for the web app and opens documents it sends; opening is up to the platform.
    /// </summary>
    public abstract class FileService : IFileService
    {
        /// <summary>
        /// The folder's whole contents are removed on each OpenFileAsync call, so it must hold
        /// nothing else.
        /// </summary>
        private const string DocumentsFolder = "SharedDocuments";

        private readonly IAppCenterService _appCenterService;
        private readonly IXamarinService _xamarinService;

        protected FileService(IAppCenterService appCenterService, IXamarinService xamarinService)
        {
            _appCenterService = appCenterService;
            _xamarinService = xamarinService;
        }

        /// <summary>
        /// Cancelled when nothing is picked; Forbidden, with the reason, without read permission.
        /// </summary>
        public async Task<ShareFileResult> GetFilesAsync(string title, IEnumerable<FileType> fileTypes)
        {
            try
            {
                var permission = await _xamarinService.VerifyStorageReadPermissionsAsync();
                // Item1 tells whether read access is held. When it is not, Item2 is passed through
                // unchanged as the error message.
                if (!permission.Item1)
                {
                    return new ShareFileResult
                    {
                        Status = ResultStatus.Forbidden,
                        Error = new JsApiErrorResponse { Type = "Forbidden", Message = permission.Item2 }
                    };
                }

                // For example, Document and PDF give .doc, .docx, .odt, .rtf, .txt and .pdf. Any
                // other FileType value adds "*". Distinct drops repeats when the same type is
                // asked for twice. A null fileTypes throws here and is caught below as an Error
                // result.
                var files = await _xamarinService.PickMultipleFilesAsync(title, fileTypes.SelectMany(GetExtensions).Distinct().ToList());
                // The picker returning null and the picker returning an empty list are both
                // treated as the user cancelling.
                if (files == null || files.Count == 0)
                {
                    return new ShareFileResult { Status = ResultStatus.Cancelled };
                }

                var sharedFiles = new List<SharedFile>();
                // Files are converted one at a time and held fully in memory as base64 strings. If
                // any conversion throws, the files already converted are discarded and the catch
                // returns an Error result.
                foreach (var file in files)
                {
                    sharedFiles.Add(new SharedFile
                    {
                        Data = await _xamarinService.ConvertFileResultToBase64StringAsync(file),
                        FileName = file.FileName,
                        MimeType = file.ContentType
                    });
                }

                return new ShareFileResult { Status = ResultStatus.Success, Data = sharedFiles };
            }
            catch (Exception ex)
            {
                // The exception is tracked before the answer is built, so the failure is recorded
                // even though the web app only receives its message.
                _appCenterService.TrackError(ex);

                return new ShareFileResult
                {
                    Status = ResultStatus.Error,
                    Error = new JsApiErrorResponse { Type = "Error", Message = ex.Message }
                };
            }
        }

        /// <summary>
        /// Writes the document into a folder emptied for it, then hands it to the platform.
        /// </summary>
        public async Task OpenFileAsync(DocumentRequest documentRequest)
        {
            var folder = Path.Combine(_xamarinService.GetMyDocumentPath(), DocumentsFolder);
            // Deleting and recreating the folder means a document from an earlier call never
            // remains beside the new one or clashes with its name.
            _xamarinService.RemoveDirectoryWhenExists(folder);
            _xamarinService.CreateDirectory(folder);

            // Path.GetFileName keeps only the last segment, so "dir/x.pdf" is written as "x.pdf"
            // inside the folder. A missing name becomes "document", with no extension.
            var filePath = Path.Combine(folder, Path.GetFileName(documentRequest.FileName ?? "document"));
            // Unlike GetFilesAsync, nothing here is caught, so a failed write or open reaches the
            // caller.
            await _xamarinService.WriteBase64ToDiskAsync(filePath, documentRequest.Data);

            await PlatformOpenFileAsync(filePath, documentRequest.MimeType);
        }

        /// <summary>
        /// Called only after the file is fully written. It receives the full path, and the MIME
        /// type exactly as the request gave it, which may be null.
        /// </summary>
        protected abstract Task PlatformOpenFileAsync(string filePath, string contentType);

        private static IEnumerable<string> GetExtensions(FileType fileType)
        {
            switch (fileType)
            {
                case FileType.Document:
                    return new[] { ".doc", ".docx", ".odt", ".rtf", ".txt" };
                case FileType.Spreadsheet:
                    return new[] { ".xls", ".xlsx", ".ods", ".csv" };
                case FileType.Presentation:
                    return new[] { ".ppt", ".pptx", ".odp" };
                case FileType.PDF:
                    return new[] { ".pdf" };
                case FileType.Images:
                    return new[] { ".jpg", ".jpeg", ".png", ".gif", ".bmp" };
                default:
                    // Any FileType value not listed above allows every file.
                    return new[] { "*" };
            }
        }
    }
}

/*
 * Handles openDocument by passing the request's document data, file name and MIME type to
 * IFileService to open. Data and MimeType must be non-blank, while FileName may be absent.
 * Validation failures and any exception from opening reject the promise with openDocumentError,
 * and success resolves it with true.
 */
using System;
using System.Threading.Tasks;
using Access.Mobile.Platform.Abstractions.Interfaces;
using Access.Mobile.Platform.Extensions.JsApi;
using Access.Mobile.Platform.Interfaces;
using Access.Mobile.Platform.Models;

namespace Access.Mobile.Platform.JsApi.Events
{
    public class OpenDocumentEvent : IJsApiEvent
    {
        private readonly IFileService _fileService;

        public OpenDocumentEvent(IFileService fileService)
        {
            _fileService = fileService;
        }

        public string FunctionName => "openDocument";

        public async Task<string> HandleAsync(string request)
        {
            var parameters = request.Deserialize<JsApiRequestParameters>();

            try
            {
                // Whitespace-only Data or MimeType counts as missing, just like null.
                if(parameters == null || parameters?.DocumentRequest == null || string.IsNullOrWhiteSpace(parameters?.DocumentRequest?.Data) || string.IsNullOrWhiteSpace(parameters?.DocumentRequest?.MimeType))
                {
                    return (parameters?.PromiseId).RejectPromise("openDocumentError", "The request to open a document needs at least the data and the mime type property.");
                }

                // A fresh DocumentRequest is built from just these three fields, so any other
                // properties of the incoming request are not passed to the file service.
                await _fileService.OpenFileAsync(new DocumentRequest
                {
                    Data = parameters?.DocumentRequest?.Data,
                    FileName = parameters?.DocumentRequest?.FileName,
                    MimeType = parameters?.DocumentRequest?.MimeType
                });

                return (parameters?.PromiseId).ResolvePromise(true);
            }
            catch(Exception ex)
            {
                return (parameters?.PromiseId).RejectPromise("openDocumentError", ex.Message);
            }
        }
    }
}

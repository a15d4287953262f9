/*
 * The answer to a file pick: a status, plus either an error when it failed or was refused, or the
 * picked files on success.
 */
using System.Collections.Generic;
using Access.Mobile.Platform.Abstractions.Models;
using Access.Mobile.Platform.Enums;

namespace Access.Mobile.Platform.Models.Js
{
    public class ShareFileResult
    {
        public ResultStatus Status { get; set; }
        public JsApiErrorResponse Error { get; set; }
        public List<SharedFile> Data { get; set; }
    }
}

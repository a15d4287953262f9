/*
 * Serves a bundled web app to an Android WebView from the app assets. Requests to the
 * offline.webapp.example host are answered from the Public asset folder, and other requests fall
 * through to default WebView loading. Each local response carries a guessed MIME type, a status
 * derived from the stream and a no-cache header. Failures go to the error tracker.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Access.Mobile.Platform.Abstractions.Android;
using Access.Mobile.Platform.Abstractions.Interfaces;
using Android.Content.Res;
using Android.Webkit;
using Microsoft.Extensions.DependencyInjection;
using Java.Net;

namespace Access.Mobile.Platform.Droid.Renderers
{
    internal class LocalWebViewClient : WebViewClient
    {
        private readonly ICurrentActivityService _currentActivityService;

        public LocalWebViewClient() : base()
        {
            // Resolved once here, while the context is read on each request to open the assets.
            _currentActivityService = App.ServiceProvider.GetService<ICurrentActivityService>();
        }

        public override WebResourceResponse ShouldInterceptRequest(WebView view, IWebResourceRequest request)
        {
            try
            {
                var fileStreamUri = request.Url;
                var fileStreamPath = request.Url.Path;

                // The host match ignores case.
                if (!fileStreamUri.Host.Equals("offline.webapp.example", StringComparison.CurrentCultureIgnoreCase))
                    return base.ShouldInterceptRequest(view, request);

                // Maps the URL path onto assets: / or an empty path gives Public/index.html, and
                // /js/app.js gives Public/js/app.js.
                var assetPath = string.IsNullOrEmpty(fileStreamPath) || fileStreamPath.Equals("/")
                    ? "Public/index.html"
                    : "Public" + fileStreamPath;

                var assetStream =
                    _currentActivityService.GetCurrentContext().Assets.Open(assetPath, Android.Content.Res.Access.Streaming);
                // The MIME type is guessed from the URL path, not from the asset path.
                var mimeType = this.GetMimeType(request.Url.Path, assetStream);
                var statusCode = this.GetStatusCode(assetStream, 200);
                var reasonPhrase = "OK";
                var responseHeaders = new Dictionary<string, string>
                {
                    {"Cache-Control", "no-cache"}
                };
                return new WebResourceResponse(mimeType, null, statusCode, reasonPhrase, responseHeaders, assetStream);
            }
            catch (Exception e)
            {
                App.ServiceProvider.GetService<IAppCenterService>().TrackError(e);
                // Returning null makes the WebView load the request itself, for example when Open
                // throws because the asset does not exist.
                return null;
            }
        }

        public override void OnReceivedError(WebView view, IWebResourceRequest request, WebResourceError error)
        {
            base.OnReceivedError(view, request, error);
        }

        private string GetMimeType(string path, Stream stream)
        {
            string result = null;
            try
            {
                // The name-based guess comes first. Only when it yields nothing are the .js, .mjs
                // and .wasm rules applied, and after those a sniff of the stream's contents.
                result = URLConnection.GuessContentTypeFromName(path);

                if (result != null && path.EndsWith(".js") && result.Equals("image/x-icon"))
                {
                    Console.WriteLine("We shouldn't be here");
                }
                if (result == null)
                {
                    if (path.EndsWith(".js") || path.EndsWith(".mjs"))
                        result = "application/javascript";
                    else if (path.EndsWith(".wasm"))
                        result = "application/wasm";
                    else
                        result = URLConnection.GuessContentTypeFromStream(stream);
                }

            }
            catch (Exception e)
            {
                // The error is logged with the path, and the result stays as it was before the
                // throw, possibly null.
                App.ServiceProvider.GetService<IAppCenterService>().TrackError(e, new Dictionary<string, string> { { "path", path } });
            }
            return result;

        }

        private int GetStatusCode(Stream stream, int defaultCode)
        {
            var result = defaultCode;
            try
            {
                // A stream that cannot be read gives 404, and a Java IO error during the check
                // gives 500.
                if (!stream.CanRead)
                    result = 404;
            }
            catch (Java.IO.IOException e)
            {
                result = 500;
                App.ServiceProvider.GetService<IAppCenterService>().TrackError(e);
            }

            return result;
        }

    }
}

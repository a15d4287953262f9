/*
 * Shows the shared HybridWebView as an Android WebView with JavaScript and DOM storage turned on,
 * and picks a local or hosted page client from a setting. Page script calls
 * jsBridge.executeNatively. The bridge passes that string to the element's
 * ProcessJsBridgeRequestAsync on the main thread, then runs the returned text as script in the
 * page. Through the messaging service, other code can also run script in the page; the renderer
 * stops listening on sign-out or on an explicit unsubscribe message. For hosted content, an HTTP
 * 4xx/5xx response or a load error on the environment's web app URL raises a LoadingErrorMessage.
 */
using System;
using System.ComponentModel;

using Android.Webkit;

using Access.Mobile.Platform.Abstractions.Interfaces;
using Access.Mobile.Platform.Abstractions.Messaging;
using Access.Mobile.Platform.Controls;
using Access.Mobile.Platform.Helpers;

using Java.Interop;

using Microsoft.Extensions.DependencyInjection;

using AWebView = Android.Webkit.WebView;
using WebView = Xamarin.Forms.WebView;
using WebViewClient = Android.Webkit.WebViewClient;

[assembly: Xamarin.Forms.ExportRenderer(typeof(HybridWebView), typeof(Access.Mobile.Platform.Droid.Renderers.HybridWebViewRenderer))]

namespace Access.Mobile.Platform.Droid.Renderers
{
    public class HybridWebViewRenderer : Xamarin.Forms.Platform.Android.ViewRenderer<HybridWebView, AWebView>
    {
        /// <summary>
        /// Kept so OnElementChanged can build the native WebView with the same context.
        /// </summary>
        private readonly Android.Content.Context _context;
        /// <summary>
        /// Resolved once per renderer instance. Subscribe and unsubscribe both use this instance,
        /// with the renderer itself as the subscriber key.
        /// </summary>
        private IMessagingService messagingService =
            App.ServiceProvider.GetService<IMessagingService>();

        public HybridWebViewRenderer(Android.Content.Context context) : base(context)
        {
            _context = context;
        }

        protected override void OnElementChanged(Xamarin.Forms.Platform.Android.ElementChangedEventArgs<HybridWebView> e)
        {
            base.OnElementChanged(e);

            // The native view is built only on the first element change; later changes reuse it.
            if (Control == null)
            {
                var webView = new AWebView(_context);
                webView.Settings.JavaScriptEnabled = true;
                webView.Settings.DomStorageEnabled = true;
                // Pinch zoom works, but the on-screen zoom buttons stay hidden.
                webView.Settings.BuiltInZoomControls = true;
                webView.Settings.DisplayZoomControls = false;
                webView.SetWebChromeClient(new OwnWebChromeClient());

                // This setting alone decides which client handles page loading.
                // HostedWebViewClient is defined below.
                if (AppConstants.AppSpecificSettings.RunAppFromLocalFiles)
                {
                    webView.SetWebViewClient(new LocalWebViewClient());
                }
                else
                {
                    webView.SetWebViewClient(new HostedWebViewClient());
                }

                SetNativeControl(webView);
            }

            // Detaching first stops the old element's property changes from reaching this
            // renderer. It also frees the "jsBridge" name before the new bridge is added.
            if (e.OldElement != null)
            {
                e.OldElement.PropertyChanged -= HybridWebView_PropertyChanged;
                Control.RemoveJavascriptInterface("jsBridge");
            }

            if (e.NewElement != null)
            {
                Element.PropertyChanged += HybridWebView_PropertyChanged;
                Control.AddJavascriptInterface(new JSBridge(this, Control), "jsBridge");
                // Assumes Source is a UrlWebViewSource; any other source type makes the cast null
                // and reading Url throws.
                Control.LoadUrl((Element.Source as Xamarin.Forms.UrlWebViewSource).Url);
                // Connects the element's navigation delegates to the native back/forward history,
                // so shared code can query and go back.
                Element.GetCurrentHistoryIndex = () =>
                {
                    return Control.CopyBackForwardList().CurrentIndex;
                };
                Element.CanGoBack = () => Control.CanGoBack();
                Element.GoBack = () => { Control.GoBack(); };
            }

            // Subscribes on every element change, including one where only the old element is
            // detached.
            SetUpMessageSubscribing();
        }
        private void SetUpMessageSubscribing()
        {
            // The result callback is null, so the script's return value is dropped, and any
            // exception is swallowed.
            messagingService.Subscribe<EvaluateJavascriptNativelyMessage>(this, (sender, data) =>
            {
                try
                {
                    Control?.EvaluateJavascript(data.Javascript, null);
                }
                catch (Exception)
                {
                }
            });

            // Sign-out and the explicit unsubscribe message both remove all three subscriptions,
            // including their own.
            messagingService.Subscribe<SignUserOutMessage>(this, (sender, data) =>
            {
                TearDownMessageSubscribing();
            });

            messagingService.Subscribe<UnsubscribeFromMessagingServiceMessage>(this, (sender, data) =>
            {
                TearDownMessageSubscribing();
            });
        }

        private void TearDownMessageSubscribing()
        {
            messagingService.Unsubscribe<EvaluateJavascriptNativelyMessage>(this);
            messagingService.Unsubscribe<SignUserOutMessage>(this);
            messagingService.Unsubscribe<UnsubscribeFromMessagingServiceMessage>(this);
        }

        private void HybridWebView_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only Source changes matter; the reload uses the same UrlWebViewSource cast as the
            // first load.
            if (e.PropertyName == "Source")
            {
                Control.LoadUrl((Element.Source as Xamarin.Forms.UrlWebViewSource).Url);
            }
        }
    }

    /// <summary>
    /// Java object exposed to page script as jsBridge. It holds the renderer weakly, so the native
    /// side does not keep a detached renderer alive.
    /// </summary>
    class JSBridge : Java.Lang.Object
    {
        readonly WeakReference<HybridWebViewRenderer> hybridWebViewRenderer;
        readonly AWebView _control;
        public JSBridge(HybridWebViewRenderer hybridWebViewRenderer, AWebView control)
        {
            this.hybridWebViewRenderer = new WeakReference<HybridWebViewRenderer>(hybridWebViewRenderer);
            _control = control;
        }

        /// <summary>
        /// These attributes make the method callable from script as jsBridge.executeNatively(data).
        /// Android invokes it on a background thread, which is why the work is posted to the main
        /// thread.
        /// </summary>
        [JavascriptInterface]
        [Export("executeNatively")]
        public void ExecuteNatively(string data)
        {
            // Calls that arrive after the renderer has been collected are silently ignored.
            if (hybridWebViewRenderer != null && hybridWebViewRenderer.TryGetTarget(out var hybridRenderer))
            {
                Xamarin.Forms.Device.BeginInvokeOnMainThread(async () =>
                {
                    try
                    {
                        // The reply runs as script in the page, so the element's handler must
                        // return executable JavaScript. If it throws, the page gets no reply.
                        var json = await hybridRenderer.Element.ProcessJsBridgeRequestAsync(data);

                        _control?.EvaluateJavascript(json, null);
                    }
                    catch (Exception)
                    {
                    }
                });
            }
        }
    }

    /// <summary>
    /// Chrome client that dismisses any fullscreen custom view as soon as one is requested.
    /// </summary>
    class OwnWebChromeClient : WebChromeClient
    {
        public override void OnShowCustomView(Android.Views.View view, ICustomViewCallback callback)
        {
            //This hides the fullscreen view for a video
            callback.OnCustomViewHidden();
            base.OnShowCustomView(view, callback);
        }

        public override void OnHideCustomView()
        {
            base.OnHideCustomView();
        }
    }

    /// <summary>
    /// Reports failures of the main web app page through the messaging service and ignores failures
    /// of other resources.
    /// </summary>
    class HostedWebViewClient : WebViewClient
    {
        public override void OnReceivedHttpError(AWebView view, IWebResourceRequest request, WebResourceResponse errorResponse)
        {
            // Only status 400 to 599 counts. For example, a 404 on the web app URL sends the
            // message, while a 404 on an image URL returns early.
            base.OnReceivedHttpError(view, request, errorResponse);

            // handles only non successfull responses
            if (errorResponse.StatusCode >= 400 && errorResponse.StatusCode <= 599)
            {
                // handle only for the Main file , not for anther
                if (!string.IsNullOrEmpty(request?.Url?.ToString()))
                {
                    // The match is exact, so a URL that differs by a trailing slash or a query
                    // string counts as another resource. If the environment or its URL is null,
                    // nothing matches and no message is sent. A request with no URL skips this
                    // check and always reports.
                    if (!request.Url.ToString().Equals(App.ServiceProvider
                        .GetService<IEnvironmentService>()?.CurrentEnvironment?.WebAppUrl))
                    {
                        return;
                    }
                }

                App.ServiceProvider.GetService<IMessagingService>().Send(new LoadingErrorMessage());
                return;
            }
        }


        /// <summary>
        /// Covers network-level failures, which have no HTTP status. It uses the same main-URL
        /// filter but no status check.
        /// </summary>
        public override void OnReceivedError(AWebView view, IWebResourceRequest request, WebResourceError error)
        {
            base.OnReceivedError(view, request, error);

            // handle only for the Main file , not for anther
            if (!string.IsNullOrEmpty(request?.Url?.ToString()))
            {
                if (!request.Url.ToString().Equals(App.ServiceProvider.GetService<IEnvironmentService>()?.CurrentEnvironment?.WebAppUrl))
                {
                    return;
                }
            }

            App.ServiceProvider.GetService<IMessagingService>().Send(new LoadingErrorMessage());
        }
    }
}

// Stand-in for Mono.Android's Android.Webkit: a web view that loads pages over the device's
// network, asks its client first, keeps its history and the scripts it is given, and holds the
// objects the page can call.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using StandIn;

namespace Android.Webkit
{
    [AttributeUsage(AttributeTargets.Method)]
    public class JavascriptInterfaceAttribute : Attribute
    {
    }

    public interface IValueCallback
    {
        void OnReceiveValue(Java.Lang.Object value);
    }

    public interface IWebResourceRequest
    {
        Android.Net.Uri Url { get; }
    }

    class WebResourceRequest : IWebResourceRequest
    {
        public WebResourceRequest(string url) { Url = Android.Net.Uri.Parse(url); }

        public Android.Net.Uri Url { get; }
    }

    public class WebResourceResponse : Java.Lang.Object
    {
        public WebResourceResponse(string mimeType, string encoding, int statusCode, string reasonPhrase, IDictionary<string, string> responseHeaders, Stream data)
        {
            StatusCode = statusCode;
            Data = data;
        }

        public int StatusCode { get; }
        public Stream Data { get; }
    }

    public class WebResourceError : Java.Lang.Object
    {
    }

    public class WebSettings : Java.Lang.Object
    {
        public bool JavaScriptEnabled { get; set; }
        public bool DomStorageEnabled { get; set; }
        public bool BuiltInZoomControls { get; set; }
        public bool DisplayZoomControls { get; set; }
    }

    public class WebBackForwardList : Java.Lang.Object
    {
        internal WebBackForwardList(int currentIndex) { CurrentIndex = currentIndex; }

        public int CurrentIndex { get; }
    }

    public class WebViewClient : Java.Lang.Object
    {
        public virtual WebResourceResponse ShouldInterceptRequest(WebView view, IWebResourceRequest request) => null;
        public virtual void OnReceivedHttpError(WebView view, IWebResourceRequest request, WebResourceResponse errorResponse) { }
        public virtual void OnReceivedError(WebView view, IWebResourceRequest request, WebResourceError error) { }
    }

    public class WebChromeClient : Java.Lang.Object
    {
        public interface ICustomViewCallback
        {
            void OnCustomViewHidden();
        }

        public virtual void OnShowCustomView(Android.Views.View view, ICustomViewCallback callback) { }
        public virtual void OnHideCustomView() { }
    }

    public class WebView : Android.Views.View
    {
        static readonly HttpClient _http = new HttpClient();

        readonly List<string> _history = new List<string>();
        readonly Dictionary<string, Java.Lang.Object> _interfaces = new Dictionary<string, Java.Lang.Object>();
        int _index = -1;
        WebViewClient _client = new WebViewClient();

        public WebView(Android.Content.Context context) : base(context) { }

        public WebSettings Settings { get; } = new WebSettings();
        public string Url => _index >= 0 ? _history[_index] : null;
        /// <summary>
        /// What the page shows: its status and text, or the error that stopped it loading.
        /// </summary>
        public string PageState { get; private set; }
        public List<string> EvaluatedScripts { get; } = new List<string>();

        public static void SetWebContentsDebuggingEnabled(bool enabled) { }

        public void SetWebViewClient(WebViewClient client) => _client = client;
        public void SetWebChromeClient(WebChromeClient client) { }
        public void AddJavascriptInterface(Java.Lang.Object target, string name) => _interfaces[name] = target;
        public void RemoveJavascriptInterface(string name) => _interfaces.Remove(name);

        /// <summary>
        /// An empty address loads nothing.
        /// </summary>
        public void LoadUrl(string url)
        {
            if (string.IsNullOrEmpty(url))
                return;
            _history.RemoveRange(_index + 1, _history.Count - _index - 1);
            _history.Add(url);
            _index = _history.Count - 1;
            Load(url);
        }

        public bool CanGoBack() => _index > 0;

        public void GoBack()
        {
            if (!CanGoBack())
                return;
            _index--;
            Load(_history[_index]);
        }

        public WebBackForwardList CopyBackForwardList() => new WebBackForwardList(_index);

        public void EvaluateJavascript(string script, IValueCallback resultCallback)
        {
            if (script != null)
                EvaluatedScripts.Add(script);
        }

        /// <summary>
        /// The page calls a method of an object the app added, as the page's script would.
        /// </summary>
        public void CallFromPage(string objectName, string method, string argument)
        {
            if (!_interfaces.TryGetValue(objectName, out var target))
                throw new InvalidOperationException($"the page has no object named {objectName}");
            var exported = target.GetType().GetMethods(BindingFlags.Public | BindingFlags.Instance).FirstOrDefault(m =>
                m.GetCustomAttribute<JavascriptInterfaceAttribute>() != null &&
                m.GetCustomAttribute<Java.Interop.ExportAttribute>()?.Name == method);
            if (exported == null)
                throw new InvalidOperationException($"{objectName} has no method {method} the page can call");
            exported.Invoke(target, new object[] { argument });
        }

        async void Load(string url)
        {
            var request = new WebResourceRequest(url);
            PageState = "loading";
            var intercepted = _client.ShouldInterceptRequest(this, request);
            if (intercepted != null)
            {
                PageState = $"{intercepted.StatusCode} {Html.VisibleText(new StreamReader(intercepted.Data).ReadToEnd())}";
                if (intercepted.StatusCode >= 400)
                    _client.OnReceivedHttpError(this, request, intercepted);
                return;
            }
            try
            {
                if (!Handset.Online)
                    throw new HttpRequestException("net::ERR_INTERNET_DISCONNECTED");
                var response = await _http.GetAsync(url);
                var body = await response.Content.ReadAsStringAsync();
                PageState = $"{(int)response.StatusCode} {Html.VisibleText(body)}";
                if ((int)response.StatusCode >= 400)
                    _client.OnReceivedHttpError(this, request, new WebResourceResponse(
                        response.Content.Headers.ContentType?.MediaType, null, (int)response.StatusCode,
                        response.ReasonPhrase, new Dictionary<string, string>(), new MemoryStream()));
            }
            catch (HttpRequestException e)
            {
                PageState = "error: " + e.Message;
                _client.OnReceivedError(this, request, new WebResourceError());
            }
        }
    }
}

namespace Java.Interop
{
    [AttributeUsage(AttributeTargets.Method)]
    public class ExportAttribute : Attribute
    {
        public ExportAttribute(string name) { Name = name; }

        public string Name { get; }
    }
}

/*
 * A WebView that hands JavaScript bridge request strings to an IJsApiEventHandler and returns its
 * string response, reporting failures through IAppCenterService.
 */
using System;
using System.Text.Json.Serialization;
using System.Threading.Tasks;
using Access.Mobile.Platform.Abstractions.Interfaces;
using Access.Mobile.Platform.JsApi.EventHandler;
using Microsoft.Extensions.DependencyInjection;
using Xamarin.Forms;

namespace Access.Mobile.Platform.Controls
{
    public class HybridWebView : WebView
    {
        private readonly IJsApiEventHandler _jsApiEventHandler;
        private readonly IAppCenterService _appCenterService;

        /// <summary>
        /// These public delegates are left null by both constructors and must be assigned before
        /// anything invokes them.
        /// </summary>
        public Func<int> GetCurrentHistoryIndex;
        public Func<bool> CanGoBack;
        public Action GoBack;

        public HybridWebView()
        {
            // Resolves from the app-wide provider; GetService yields null for an unregistered
            // service.
            _jsApiEventHandler = App.ServiceProvider.GetService<IJsApiEventHandler>();
            _appCenterService = App.ServiceProvider.GetService<IAppCenterService>();
        }

        public HybridWebView(IJsApiEventHandler jsApiEventHandler,
            IAppCenterService appCenterService)
        {
            _jsApiEventHandler = jsApiEventHandler;
            _appCenterService = appCenterService;
        }

        #region Methods

        /// <summary>
        /// Returns null for null or empty input, and also after any exception, which is tracked
        /// first; otherwise it returns the handler's response.
        /// </summary>
        public async Task<string> ProcessJsBridgeRequestAsync(string data)
        {
            try
            {
                if (string.IsNullOrEmpty(data))
                {
                    return null;
                }

                return await _jsApiEventHandler.ProcessAsync(data);
            }
            catch (Exception e)
            {
                _appCenterService.TrackError(e);
                return null;
            }
        }

        #endregion
    }
}

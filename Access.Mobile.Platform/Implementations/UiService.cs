/*
 * Shows Xamarin.Forms dialogs on the current application's main page and reads values from the
 * application resource dictionary. IsAlertCurrentlyDisplayed stays true while a dialog is being
 * awaited and is cleared in each dialog method's finally block, including when the dialog throws.
 * Errors are tracked and turned into null or default results instead of exceptions.
 */
using System;
using System.Threading.Tasks;
using Access.Mobile.Platform.Abstractions.Interfaces;
using Xamarin.Forms;

namespace Access.Mobile.Platform.Implementations
{
    public class UiService : IUiService
    {
        private readonly IAppCenterService _appCenterService;

        public UiService(IAppCenterService appCenterService)
        {
            _appCenterService = appCenterService;
        }

        public bool IsWebApplicationInForeground { get; set; }

        /// <summary>
        /// Only the three dialog methods in this class change this value.
        /// </summary>
        public bool IsAlertCurrentlyDisplayed { get; private set; }

        public DateTime OnSleepTimestamp { get; set; }

        public async Task<string> DisplayActionSheetAsync(string title, string cancel, string destruction, string[] buttons)
        {
            try
            {
                IsAlertCurrentlyDisplayed = true;

                // Returns the text of the pressed button. A null result here means the dialog
                // threw.
                return await Application.Current.MainPage.DisplayActionSheet(title, cancel, destruction, buttons);
            }
            catch (Exception ex)
            {
                _appCenterService.TrackError(ex);

                return null;
            }
            finally
            {
                IsAlertCurrentlyDisplayed = false;
            }
        }

        public async Task DisplayAlertAsync(string title, string message, string cancel)
        {
            try
            {
                IsAlertCurrentlyDisplayed = true;

                await Application.Current.MainPage.DisplayAlert(title, message, cancel);
            }
            catch (Exception ex)
            {
                _appCenterService.TrackError(ex);
            }
            finally
            {
                IsAlertCurrentlyDisplayed = false;
            }
        }

        /// <summary>
        /// True means accept, false means cancel, and null only occurs when the dialog threw.
        /// </summary>
        public async Task<bool?> DisplayConfirmationAlertAsync(string title, string message, string accept, string cancel)
        {
            try
            {
                IsAlertCurrentlyDisplayed = true;

                return await Application.Current.MainPage.DisplayAlert(title, message, accept, cancel);
            }
            catch (Exception ex)
            {
                _appCenterService.TrackError(ex);

                return null;
            }
            finally
            {
                IsAlertCurrentlyDisplayed = false;
            }
        }

        /// <summary>
        /// A missing key returns default(T). A resource of a different type makes the cast throw,
        /// which is caught and also returns default(T). For example, asking for an int under a key
        /// that holds a Color gives 0.
        /// </summary>
        public T GetResourceFromDictionary<T>(string key)
        {
            try
            {
                if (Application.Current.Resources.TryGetValue(key, out var resource))
                {
                    return (T)resource;
                }
                else
                {
                    return default(T);
                }
            }
            catch (Exception ex)
            {
                _appCenterService.TrackError(ex);

                return default(T);
            }
        }
    }
}

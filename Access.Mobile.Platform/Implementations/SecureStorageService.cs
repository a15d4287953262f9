/*
 * Wraps Xamarin.Essentials SecureStorage so that failures never reach the caller. Each method
 * reports the exception to the app center service, without the key, and returns null or false
 * instead.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Access.Mobile.Platform.Abstractions.Interfaces;
using Xamarin.Essentials;

namespace Access.Mobile.Platform.Implementations
{
    public class SecureStorageService : ISecureStorageService
    {
        private readonly IAppCenterService _appCenterService;

        public SecureStorageService(IAppCenterService appCenterService)
        {
            _appCenterService = appCenterService;
        }


        public async Task<string> GetAsync(string key)
        {
            try
            {
                // A missing key and a failed read both return null, so callers cannot distinguish
                // them.
                return await SecureStorage.GetAsync(key);
            }
            catch(Exception e)
            {
                _appCenterService.TrackError(e);

                return null;
            }
        }

        public bool Remove(string key)
        {
            try
            {
                // SecureStorage's own result is passed through, so false means either that nothing
                // was removed or that the call failed.
                return SecureStorage.Remove(key);
            }
            catch(Exception e)
            {
                _appCenterService.TrackError(e);

                return false;
            }
        }

        public bool RemoveAll()
        {
            try
            {
                SecureStorage.RemoveAll();

                return true;
            }
            catch(Exception e)
            {
                _appCenterService.TrackError(e);

                return false;
            }
        }

        public async Task<bool> SetAsync(string key, string value)
        {
            try
            {
                // true is returned only after the awaited write finishes; an exception during the
                // write yields false.
                await SecureStorage.SetAsync(key, value);
                return true;
            }
            catch(Exception e)
            {
                _appCenterService.TrackError(e);

                return false;
            }
        }
    }
}

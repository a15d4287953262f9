/*
 * Wraps Xamarin.Essentials Preferences with typed getters and setters that never throw: any
 * exception is reported to the app center service along with the key, and the call returns false
 * or the caller's default. When the app is configured to include a share extension, every write
 * and removal is repeated in the group named by SharedAppGroupName, so the extension sees the same
 * values. Reads and ContainsKey look only at the app's default store. Guid values are stored as
 * strings, since Preferences has no Guid overload, and are parsed back on read.
 */
using System;
using System.Collections.Generic;
using Access.Mobile.Platform.Abstractions.Interfaces;
using Access.Mobile.Platform.Helpers;
using Xamarin.Essentials;

namespace Access.Mobile.Platform.Implementations
{
    public class PreferenceService : IPreferenceService
    {
        private readonly IAppCenterService _appCenterService;
        /// <summary>
        /// Both settings are copied from AppConstants when the instance is created and are used by
        /// every write, remove and clear below.
        /// </summary>
        private readonly bool AppIncludesShareExtension = AppConstants.AppSpecificSettings.IncludesShareExtension;
        private readonly string SharedAppGroupName = AppConstants.AppSpecificSettings.SharedAppGroupName;

        public PreferenceService(IAppCenterService appCenterService)
        {
            _appCenterService = appCenterService;
        }


        /// <summary>
        /// Returns true only if both clears finish without throwing, or the single clear does when
        /// no share extension is included.
        /// </summary>
        public bool Clear()
        {
            try
            {
                // The default store is cleared first; if the shared-group clear then throws, the
                // default store stays empty while the method returns false.
                Preferences.Clear();

                if (AppIncludesShareExtension) Preferences.Clear(SharedAppGroupName);

                return true;
            }
            catch (Exception e)
            {
                _appCenterService.TrackError(e);
                return false;
            }
        }

        /// <summary>
        /// A true result means only that no exception was raised, not that the key existed
        /// beforehand.
        /// </summary>
        public bool Remove(string key)
        {
            try
            {
                Preferences.Remove(key);
                // If this second removal fails, the key is already gone from the default store but
                // remains in the shared group, and the method returns false.
                if (AppIncludesShareExtension) Preferences.Remove(key, SharedAppGroupName);

                return true;
            }
            catch (Exception e)
            {
                // The key is attached to the tracked error as a property so the failing entry can
                // be identified.
                _appCenterService.TrackError(e, new Dictionary<string, string>
                {
                    { "key", key }
                });

                return false;
            }
        }


        public bool ContainsKey(string key)
        {
            try
            {
                // Only the default store is checked, so a key present solely in the shared group
                // reports false.
                return Preferences.ContainsKey(key);
            }
            catch (Exception e)
            {
                _appCenterService.TrackError(e, new Dictionary<string, string>
                {
                    { "key", key }
                });

                return false;
            }
        }



        public string Get(string key, string defaultValue)
        {
            try
            {
                // Returns defaultValue both when the key is absent and when reading fails, so
                // callers cannot tell the two apart.
                return Preferences.Get(key, defaultValue);
            }
            catch(Exception e)
            {
                _appCenterService.TrackError(e, new Dictionary<string, string>
                {
                    { "key", key }
                });

                return defaultValue;
            }
        }

        public bool Get(string key, bool defaultValue)
        {
            try
            {
                return Preferences.Get(key, defaultValue);
            }
            catch(Exception e)
            {
                _appCenterService.TrackError(e, new Dictionary<string, string>
                {
                    { "key", key }
                });

                return defaultValue;
            }
        }

        public int Get(string key, int defaultValue)
        {
            try
            {
                return Preferences.Get(key, defaultValue);
            }
            catch(Exception e)
            {
                _appCenterService.TrackError(e, new Dictionary<string, string>
                {
                    { "key", key }
                });

                return defaultValue;
            }
        }

        public double Get(string key, double defaultValue)
        {
            try
            {
                return Preferences.Get(key, defaultValue);
            }
            catch(Exception e)
            {
                _appCenterService.TrackError(e, new Dictionary<string, string>
                {
                    { "key", key }
                });

                return defaultValue;
            }
        }

        public float Get(string key, float defaultValue)
        {
            try
            {
                return Preferences.Get(key, defaultValue);
            }
            catch(Exception e)
            {
                _appCenterService.TrackError(e, new Dictionary<string, string>
                {
                    { "key", key }
                });

                return defaultValue;
            }
        }

        public long Get(string key, long defaultValue)
        {
            try
            {
                return Preferences.Get(key, defaultValue);
            }
            catch(Exception e)
            {
                _appCenterService.TrackError(e, new Dictionary<string, string>
                {
                    { "key", key }
                });

                return defaultValue;
            }
        }

        /// <summary>
        /// DateTime goes through Preferences' own DateTime overload, unlike Guid, so no parsing
        /// happens here.
        /// </summary>
        public DateTime Get(string key, DateTime defaultValue)
        {
            try
            {
                return Preferences.Get(key, defaultValue);
            }
            catch(Exception e)
            {
                _appCenterService.TrackError(e, new Dictionary<string, string>
                {
                    { "key", key }
                });

                return defaultValue;
            }
        }

        public Guid? Get(string key, Guid? defaultValue)
        {
            try
            {
                // The null default can only bind to the string overload, so a missing key comes
                // back as null rather than an empty Guid.
                var valueAsString = Preferences.Get(key, null);

                if (valueAsString is null) return defaultValue;

                // A stored value that is not a valid Guid, for example text written under the same
                // key through the string setter, falls back to defaultValue instead of throwing.
                return Guid.TryParse(valueAsString, out var valueAsGuid)
                    ? valueAsGuid
                    : defaultValue;
            }
            catch(Exception e)
            {
                _appCenterService.TrackError(e, new Dictionary<string, string>
                {
                    { "key", key }
                });

                return defaultValue;
            }
        }



        public bool Set(string key, string value)
        {
            try
            {
                // The default store is written first; if the shared-group write throws, the two
                // stores hold different values and false is returned.
                Preferences.Set(key, value);

                if (AppIncludesShareExtension) Preferences.Set(key, value, SharedAppGroupName);

                return true;
            }
            catch(Exception e)
            {
                _appCenterService.TrackError(e, new Dictionary<string, string>
                {
                    { "key", key }
                });

                return false;
            }
        }

        /// <summary>
        /// Each typed Set uses the Preferences overload of the same type, so a value must be read
        /// back with the getter of the same type.
        /// </summary>
        public bool Set(string key, bool value)
        {
            try
            {
                Preferences.Set(key, value);

                if (AppIncludesShareExtension) Preferences.Set(key, value, SharedAppGroupName);

                return true;
            }
            catch(Exception e)
            {
                _appCenterService.TrackError(e, new Dictionary<string, string>
                {
                    { "key", key }
                });

                return false;
            }
        }

        public bool Set(string key, int value)
        {
            try
            {
                Preferences.Set(key, value);

                if (AppIncludesShareExtension) Preferences.Set(key, value, SharedAppGroupName);

                return true;
            }
            catch(Exception e)
            {
                _appCenterService.TrackError(e, new Dictionary<string, string>
                {
                    { "key", key }
                });

                return false;
            }
        }

        public bool Set(string key, double value)
        {
            try
            {
                Preferences.Set(key, value);

                if (AppIncludesShareExtension) Preferences.Set(key, value, SharedAppGroupName);

                return true;
            }
            catch(Exception e)
            {
                _appCenterService.TrackError(e, new Dictionary<string, string>
                {
                    { "key", key }
                });

                return false;
            }
        }

        public bool Set(string key, float value)
        {
            try
            {
                Preferences.Set(key, value);

                if (AppIncludesShareExtension) Preferences.Set(key, value, SharedAppGroupName);

                return true;
            }
            catch(Exception e)
            {
                _appCenterService.TrackError(e, new Dictionary<string, string>
                {
                    { "key", key }
                });

                return false;
            }
        }

        public bool Set(string key, long value)
        {
            try
            {
                Preferences.Set(key, value);

                if (AppIncludesShareExtension) Preferences.Set(key, value, SharedAppGroupName);

                return true;
            }
            catch(Exception e)
            {
                _appCenterService.TrackError(e, new Dictionary<string, string>
                {
                    { "key", key }
                });

                return false;
            }
        }

        /// <summary>
        /// Same shape as the other setters; the DateTime getter reads this value back through the
        /// matching Preferences overload.
        /// </summary>
        public bool Set(string key, DateTime value)
        {
            try
            {
                Preferences.Set(key, value);

                if (AppIncludesShareExtension) Preferences.Set(key, value, SharedAppGroupName);

                return true;
            }
            catch(Exception e)
            {
                _appCenterService.TrackError(e, new Dictionary<string, string>
                {
                    { "key", key }
                });

                return false;
            }
        }

        /// <summary>
        /// There is no nullable overload here, so clearing a Guid means calling Remove; the Guid
        /// getter then returns its default.
        /// </summary>
        public bool Set(string key, Guid value)
        {
            try
            {
                // ToString gives the 36-character hyphenated form, which Guid.TryParse in the Guid
                // getter reads back.
                Preferences.Set(key, value.ToString());

                if (AppIncludesShareExtension) Preferences.Set(key, value.ToString(), SharedAppGroupName);

                return true;
            }
            catch(Exception e)
            {
                _appCenterService.TrackError(e, new Dictionary<string, string>
                {
                    { "key", key }
                });

                return false;
            }
        }
    }
}

using System;

namespace Access.Mobile.Platform.Abstractions.Interfaces
{
    /// <summary>
    /// Reads give the default when the key is missing or the read fails; writes report success.
    /// </summary>
    public interface IPreferenceService
    {
        string Get(string key, string defaultValue);
        bool Get(string key, bool defaultValue);
        int Get(string key, int defaultValue);
        Guid? Get(string key, Guid? defaultValue);

        bool Set(string key, string value);
        bool Set(string key, bool value);
        bool Set(string key, int value);
        bool Set(string key, Guid value);
    }
}

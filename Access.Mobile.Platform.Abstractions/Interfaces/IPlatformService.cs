/*
 * Read-only app-specific feature flags and preference key names, exposed as properties to whatever
 * code holds this interface.
 */
namespace Access.Mobile.Platform.Abstractions.Interfaces
{
    public interface IPlatformService
    {
        bool AppSpecificSettings_SupportOffline { get; }
        bool AppSpecificSettings_SupportRegionalSignIn { get; }
        bool AppSpecificSettings_EnableSecuritySignIn { get; }

        string PreferenceServiceKeys_SuccessfullySetupPIN { get; }
        string PreferenceServiceKeys_CurrentRegion { get; }
    }
}

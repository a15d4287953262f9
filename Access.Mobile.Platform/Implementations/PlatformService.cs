/*
 * Exposes selected AppConstants values as flat instance properties behind IPlatformService, so
 * callers read app settings, preference key names and logo paths through an interface.
 */
using Access.Mobile.Platform.Abstractions.Interfaces;
using Access.Mobile.Platform.Helpers;

namespace Access.Mobile.Platform.Implementations
{
    public class PlatformService : IPlatformService
    {
        #region AppSpecificSettings

        /// <summary>
        /// Each flag is read from AppConstants at access time; the instance stores nothing itself.
        /// </summary>
        public bool AppSpecificSettings_SupportOffline => AppConstants.AppSpecificSettings.SupportOffline;
        public bool AppSpecificSettings_SupportRegionalSignIn => AppConstants.AppSpecificSettings.SupportRegionalSignIn;
        public bool AppSpecificSettings_EnableSecuritySignIn => AppConstants.AppSpecificSettings.EnableSecuritySignIn;

        #endregion AppSpecificSettings


        #region PreferenceServiceKeys

        public string PreferenceServiceKeys_SuccessfullySetupPIN => AppConstants.PreferenceServiceKeys.SuccessfullySetupPIN;
        public string PreferenceServiceKeys_CurrentRegion => AppConstants.PreferenceServiceKeys.CurrentRegion;

        #endregion PreferenceServiceKeys

        #region AppFullProductLogoSettings

        /// <summary>
        /// These are expression-bodied, so ToSvgPathData runs again on every read instead of being
        /// cached.
        /// </summary>
        public string AppFullProductLogoSettings_AccessLogoPath => AppConstants.AppFullProductLogoSettings.AccessLogoPath.ToSvgPathData();
        public string AppFullProductLogoSettings_AccessTextPath => AppConstants.AppFullProductLogoSettings.AccessTextPath.ToSvgPathData();
        public string AppFullProductLogoSettings_ProductTextPath => AppConstants.AppFullProductLogoSettings.ProductTextPath.ToSvgPathData();

        #endregion AppFullProductLogoSettings
    }
}

/*
 * Integer identifiers for configuration parameters, each member standing for one setting.
 */
namespace ManagedWpfUI
{
    public enum ConfigParamIDs
    {
        /// <summary>
        /// Hex and decimal literals are mixed but mean the same thing: the 34 members cover every
        /// value from 0 to 33 exactly once, so the next free value is 34 (0x22).
        /// </summary>
        idAboutNameOverwrite = 0x18,
        idAboutTrayMenuUrl = 0x19,
        idAboutUrl = 9,
        idAllowUiLanguageSelection = 3,
        idApplicationName = 0x16,
        idCanChangeProfile = 1,
        idCanDisableDriverCompletely = 5,
        idCaptiveAddress = 15,
        idClientHash = 12,
        idCulture = 0x21,
        idIsFilteringDisabled = 4,
        idIsInternetEnabled = 6,
        idIsPresent_profileNameTranslation = 2,
        idIsSpyProxyEnabled = 7,
        idListOfAntiviruses = 0x1a,
        idListOfUsers = 0x1b,
        idMachineHash = 14,
        idName_profileNameTranslation = 0x12,
        idPassword = 10,
        idPoliciesLastStatus = 30,
        idPoliciesLastUpdated = 0x1d,
        idPollNotificationsServerAddress = 0x15,
        idProfileName = 11,
        idProfilePassword = 13,
        idProviderIcon = 20,
        idRunningVersion = 0x20,
        idSettingsAnalyzerAddresses = 0x1c,
        idSettingsDatabaseServerAddress = 0x10,
        idSettingsSpyProxyServerAddress = 0x11,
        idStartDebuggerStatus = 0x1f,
        idTranslation_profileNameTranslation = 0x13,
        idUploadFilteringLogsAddress = 0x17,
        idUploadFilteringLogsToElk = 8,
        /// <summary>
        /// Zero is also the default of an uninitialized ConfigParamIDs field, so an unset value
        /// reads as this member.
        /// </summary>
        idUserNeedsValidating = 0
    }
}

// Stand-in for the native filtering client: the example of how the host starts the settings dialog.
// The dialog opens on Windows; under Mono it stops where WPF is needed.
namespace NativeHostStandIn
{
    using System;
    using ManagedWpfUI;

    public static class Program
    {
        [STAThread]
        public static int Main()
        {
            using (var host = new NativeHost())
            {
                host.Dialog.errorHandlerLogLevel = (int)Logger.IC_LOG_LEVEL.IC_LOG_LEVEL_INFO;
                host.Dialog.startPage = ConfigDialogPage.PROFILE_PAGE;
                host.Dialog.settingsIntervalUpdatePoliciesSeconds = 3600;
                host.Dialog.uploadFilteringLogsInterval = 3600;
                host.Strings[ConfigParamIDs.idApplicationName] = "Filtering client";
                host.Strings[ConfigParamIDs.idCulture] = "en-US";
                host.Strings[ConfigParamIDs.idPassword] = "control";
                host.Strings[ConfigParamIDs.idClientHash] = "example.org";
                host.Strings[ConfigParamIDs.idProfileName] = "alice";
                host.Strings[ConfigParamIDs.idProfilePassword] = "secret";
                host.Strings[ConfigParamIDs.idListOfUsers] = "alice" + ConfigParameters.PIPE_IPC_SEPARATOR + "bob";
                host.Strings[ConfigParamIDs.idListOfAntiviruses] = "";
                host.Strings[ConfigParamIDs.idSettingsAnalyzerAddresses] = "analyzer.example.org:8443s 1 IT";
                host.Strings[ConfigParamIDs.idRunningVersion] = "1.0.0";
                host.Strings[ConfigParamIDs.idMachineHash] = "0123456789abcdef";
                host.Strings[ConfigParamIDs.idSettingsDatabaseServerAddress] = "https://db.example.org";
                host.Strings[ConfigParamIDs.idUploadFilteringLogsAddress] = "https://logs.example.org";
                host.Strings[ConfigParamIDs.idAboutUrl] = "about:blank";
                host.Strings[ConfigParamIDs.idAboutNameOverwrite] = "";
                host.Strings[ConfigParamIDs.idPollNotificationsServerAddress] = "";
                host.Strings[ConfigParamIDs.idPoliciesLastUpdated] = "0";
                host.Strings[ConfigParamIDs.idPoliciesLastStatus] = "OK";
                host.Strings[ConfigParamIDs.idName_profileNameTranslation] = "";
                host.Strings[ConfigParamIDs.idTranslation_profileNameTranslation] = "";
                foreach (var id in new[] { ConfigParamIDs.idUserNeedsValidating, ConfigParamIDs.idCanChangeProfile, ConfigParamIDs.idIsPresent_profileNameTranslation,
                    ConfigParamIDs.idIsFilteringDisabled, ConfigParamIDs.idIsSpyProxyEnabled, ConfigParamIDs.idUploadFilteringLogsToElk, ConfigParamIDs.idAllowUiLanguageSelection })
                {
                    host.Bools[id] = id == ConfigParamIDs.idCanChangeProfile;
                }
                host.Bools[ConfigParamIDs.idIsInternetEnabled] = true;
                host.MainParams["policy_logs_hide_user"] = "0";
                host.Build();

                var result = host.ShowConfigDialog();
                Console.WriteLine("Dialog closed: " + result);
                return 0;
            }
        }
    }
}

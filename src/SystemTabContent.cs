/*
 * Fills a settings grid with read-only configuration rows and runs two background actions,
 * updating the program and uploading logs, whose progress comes back through callbacks. On Loaded,
 * it reads ConfigParameters from the DataContext and builds a list of Property rows. The
 * GetProperty overloads build these rows by wrapping plain strings in tasks and binding localized
 * names and descriptions. The single action button starts one of the two actions through
 * configParams and disables its status label. The matching progress callback then sets localized
 * status text and re-enables the label when the action ends or fails. configParams is only
 * assigned in OnLoaded, so the button and the update callback depend on Loaded having run first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using ManagedWpfUI.LocalizationNamespace;
using CheckBox = System.Windows.Controls.CheckBox;
using MessageBox = System.Windows.MessageBox;
using Window = System.Windows.Window;



namespace ManagedWpfUI
{
    // sets the content of the "system tab"
    public partial class SystemTabContent : UserControl
    {
        /// <summary>
        /// Taken from the DataContext in OnLoaded; the button handler and the update callback use
        /// it to start actions and to read the updated version.
        /// </summary>
        private ConfigParameters configParams;

        // returns true if a latest version is known and it differs from the version currently in use
        public static bool IsNewVersion(string currentVersion, string latestVersion)
        {
            // The comparison is exact and ordinal, so "1.2" against "1.2.0" counts as new, while a
            // null or empty latest version always gives false.
            return !String.IsNullOrEmpty(latestVersion) && currentVersion != latestVersion;
        }

        // initializes a new instance of the control
        public SystemTabContent()
        {
            this.InitializeComponent();
            // assigns the OnLoaded event
            this.Loaded += this.OnLoaded;
        }


        /// <summary>
        /// Walks up the visual tree from the expander to its enclosing DataGridRow and flips that
        /// row's details visibility. Because it toggles rather than sets, it relies on the details
        /// state matching the expander. If there is no row ancestor, nothing happens.
        /// </summary>
        private void Expander_OnCollapsed(object sender, RoutedEventArgs e)
        {
            var element = sender as Visual;
            while (element != null)
            {
                if (element is DataGridRow)
                {
                    var row = (DataGridRow)element;
                    row.DetailsVisibility = (row.DetailsVisibility == Visibility.Visible)
                        ? Visibility.Collapsed : Visibility.Visible;
                    return;
                }

                // The loop ends when the root is reached or when a parent is not a Visual, since
                // either makes element null.
                element = VisualTreeHelper.GetParent(element) as Visual;
            }
        }

        /// <summary>
        /// This handler uses the same toggle as the collapse handler, so expanding shows the
        /// details only if they were collapsed.
        /// </summary>
        private void Expander_OnExpanded(object sender, RoutedEventArgs e)
        {
            var element = sender as Visual;
            while (element != null)
            {
                if (element is DataGridRow)
                {
                    var row = (DataGridRow)element;
                    row.DetailsVisibility = (row.DetailsVisibility == Visibility.Visible)
                        ? Visibility.Collapsed : Visibility.Visible;
                    return;
                }

                element = VisualTreeHelper.GetParent(element) as Visual;
            }
        }
        private void CheckForUpdates_Click(object sender, RoutedEventArgs e)
        {
            // the button's caption tells whether to check for updates or to send the logs
            string content = (sender as Button).Content.ToString();
            // The button text is compared with a fixed English literal. Any other caption,
            // including a translated one, takes the send-logs branch.
            if (content == "Check for updates")
            {
                // The label stays disabled until OnUpdateBinariesProgress reports an error or a
                // final result code.
                hiddenUpdateStatus.IsEnabled = false;
                this.configParams.CallbackUpdateBinaries(0);
            }
            else
            {
                hiddenLogsStatus.IsEnabled = false;
                this.configParams.CallbackSendLogs(0);
            }
        }

        /// <summary>
        /// This overload takes resource keys and an existing task. It wraps the keys in
        /// LocExtension so the row's name and description follow the current language.
        /// </summary>
        private Property GetProperty(String NamePropertyString, NotifyTaskCompletion<string> Value,
            String DescriptionPropertyString)
        {
            return GetProperty(new LocExtension(NamePropertyString), Value,
                new LocExtension(DescriptionPropertyString));
        }

        #region callback events

        // update progress callback
        public async Task<IntPtr> OnUpdateBinariesProgress(IntPtr wParam, IntPtr lParam)
        {
            Logger.Instance.LoggerInfo(String.Format("OnUpdateBinariesProgress: {0},{1}",
                    wParam.ToInt32(), lParam.ToInt32()),
                "OnUpdateBinariesProgress", 84);

            // Both callbacks share one convention. A non-negative lParam is the progress and
            // wParam is the total. A negative lParam means wParam carries an RpcServerReturn code
            // instead.
            if (lParam.ToInt32() < 0) // an error occurred!
            {
                var rpcReturn = (RpcServerReturn)wParam.ToInt32(); // the error number is in wParam...

                // only if the update was successful...
                if (rpcReturn == RpcServerReturn.RPC_GET_BINARIES_SUCCESS)
                {
                    // then change the label with the latest version
                    this.hiddenLatestVersion.Text = await this.configParams.GetMainParamAsync("main_version_updated");
                }

                // turn the progress bar off
                this.hiddenUpdateStatus.Text = TranslationSource.Instance[RpcReturnToString(rpcReturn)];
                // The label is re-enabled for every result code, successful or not, so the user
                // can check again.
                this.hiddenUpdateStatus.IsEnabled = true;
            }
            else
            {
                // compute progress
                var progress = (double)lParam.ToInt32() / (double)wParam.ToInt32() * 100;
                // For example, 30 of 100 gives 30%, which shows "checking"; 60 of 100 gives 60%,
                // which shows "downloading". A zero total yields infinity or NaN, and both fail
                // the < 50 test, so the label shows "downloading".
                hiddenUpdateStatus.Text = TranslationSource.Instance[progress < 50 ? "LabelUpdateBinariesChecking" : "LabelUpdateBinarieDownloading"];
                hiddenUpdateStatus.IsEnabled = false;
            }

            // The result is always zero; callers get nothing back beyond completion.
            return IntPtr.Zero;
        }
        // send logs progress callback
        public async Task<IntPtr> OnSendLogsProgress(IntPtr wParam, IntPtr lParam)
        {
            // The log line below prints lParam before wParam, which is the reverse of the update
            // callback's log order.
            var progress = lParam.ToInt32();
            var total = wParam.ToInt32();
            Logger.Instance.LoggerInfo(String.Format("OnSendLogsProgress: {0},{1}",
                lParam.ToInt32(), wParam.ToInt32()),
                "OnSendLogsProgress", 111);

            if (progress < 0) // an error occurred!
            {
                var rpcReturn = (RpcServerReturn)wParam.ToInt32(); // the error number is in wParam...
                hiddenLogsStatus.Text = TranslationSource.Instance[RpcReturnToString(rpcReturn)];
                hiddenLogsStatus.IsEnabled = true;
            }
            else
            {
                // The zero check comes before the total check, so a zero total with zero progress
                // reports "starting", not "completed".
                if (progress == 0) // sending has just started
                {
                    hiddenLogsStatus.Text = TranslationSource.Instance["LabelSendLogsStarting"];
                    hiddenLogsStatus.IsEnabled = false;
                }
                else if (progress == total) // sending has completed
                {
                    hiddenLogsStatus.Text = TranslationSource.Instance["LabelSendLogsCompleted"];
                    hiddenLogsStatus.IsEnabled = true;
                }
                else // progress is being made
                {
                    // The percentage is truncated, not rounded: 3 of 8 gives 37.5, which becomes
                    // 37.
                    var percentage = (int) ((double) progress / (double) total * 100);
                    
                    // The percentage is passed as an argument to the localized message, and a
                    // binding is used so the text follows language changes.
                    var bind = new LocExtension("LabelSendLogsUploading", percentage.ToString());
                    BindingOperations.SetBinding(hiddenLogsStatus, TextBlock.TextProperty, bind);
                    hiddenLogsStatus.IsEnabled = false;
                }
            }

            return IntPtr.Zero;
        }

        // converts rpc return code to string
        private string RpcReturnToString(RpcServerReturn rpcReturn)
        {
            // Returns a resource key, not display text; callers look the key up in
            // TranslationSource. Several error codes share the same generic key.
            switch (rpcReturn)
            {
                case RpcServerReturn.ERROR_RPC_GET_BINARIES_NO_CALLBACK:
                case RpcServerReturn.ERROR_RPC_GET_BINARIES_IN_CALLBACK:
                case RpcServerReturn.ERROR_RPC_COMMAND_FAILED:
                case RpcServerReturn.ERROR_RPC_GET_BINARIES_WRITE_CONTENT:
                case RpcServerReturn.ERROR_RPC_GET_BINARIES_NO_CONTENT:
                case RpcServerReturn.ERROR_RPC_GET_BINARIES_SAVE_UPDATE:
                case RpcServerReturn.ERROR_RPC_RESPONSE_ERROR:
                case RpcServerReturn.ERROR_RPC_NO_RESPONSE:
                case RpcServerReturn.ERROR_RPC_NOT_INITIALIZED:
                    return "LabelUpdateBinariesError"; // "Cannot update (error)";

                case RpcServerReturn.RPC_GET_BINARIES_SUCCESS:
                    return "LabelUpdateBinariesNewVersionReady"; // "A new version is ready (restart needed)";

                case RpcServerReturn.RPC_GET_BINARIES_READY_TO_DOWNLOAD:
                    return "LabelUpdateBinarieNewVersionAvailable"; // "A new version is available";

                case RpcServerReturn.NO_ERROR_RPC:
                case RpcServerReturn.RPC_GET_BINARIES_LATEST_VERSION:
                    return "LabelUpdateBinariesNoNewVersion"; // "This version is up-to-date";



                case RpcServerReturn.ERROR_RPC_SEND_LOGS_FAILED_ALL:
                    return "LabelFailedToSendLogs"; // "Failed to send logs";

                case RpcServerReturn.ERROR_RPC_SEND_LOGS_EMPTY:
                    return "LabelEmptySendLogs"; // "No logs to send";

                case RpcServerReturn.WARNING_RPC_SEND_LOGS_SOME_FAILED:
                    return "LabelFailedPartiallyToSendLogs"; // "Some logs failed to be sent";

                case RpcServerReturn.ERROR_RPC_SEND_LOGS_TIMEOUT:
                    return "LabelFailedToSendLogsTimeout"; // "Failed to communicate with the server";

                case RpcServerReturn.ERROR_RPC_SEND_LOGS_AUTH_ERROR:
                    return "LabelFailedToSendLogsAuth"; // "Authentication with the server failed";
            }
            // Any code not listed above, including values outside the enum cast from wParam, maps
            // to this key.
            return "ErrorCodeUnknown"; //unknown
        }

        private async Task<string> MimicTaskAsync(string value)
        {
            // Wraps a value that is already known in a task that runs on the thread pool. This
            // lets static strings use the same NotifyTaskCompletion row type as asynchronous
            // values.
            return await Task.Factory.StartNew(() => value);
        }

        private Property GetProperty(String NamePropertyString, string Value, string DescriptionPropertyString)
        {
            // Both strings are treated as resource keys and not as display text.
            var taskCompletion = new NotifyTaskCompletion<string>(MimicTaskAsync(Value));
            return GetProperty(new LocExtension(NamePropertyString), taskCompletion,
                new LocExtension(DescriptionPropertyString));
        }

        private Property GetProperty(LocExtension NameBinding, NotifyTaskCompletion<string> Value,
            LocExtension DescriptionBinding)
        {
            // Value is assigned directly, while Name and Description are bindings, so only the
            // labels re-evaluate when the language changes.
            var prop = new Property { Value = Value };
            BindingOperations.SetBinding(prop, Property.NameProperty, NameBinding);
            BindingOperations.SetBinding(prop, Property.DescriptionProperty, DescriptionBinding);
            return prop;
        }


        /// <summary>
        /// Builds the rows once. The handler removes itself from Loaded at the end, so reloading
        /// the control does not rebuild or duplicate the list. Rows appear in the order they are
        /// added.
        /// </summary>
        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            // get configuration parameters
            this.configParams = (ConfigParameters) DataContext;

            // show the client version as x64 or x32 according to the running process
            var value = this.configParams.RunningVersion;
            // The suffix reflects the bitness of the process, not the operating system, so a
            // 32-bit build on a 64-bit system shows " x32". For example, "5.1" becomes "5.1 x64".
            value += Environment.Is64BitProcess ? " x64" : " x32";

            // property for the current running version, expandable to show the latest version available
            Property ActualVersion = GetProperty(new LocExtension("LabelRunningVersion"),
                new NotifyTaskCompletion<string>(MimicTaskAsync(value)),
                new LocExtension("LabelRunningVersion"));
            ActualVersion.HasExpander = true;
            // CurrentVersion keeps the plain version without the bitness suffix that the displayed
            // value carries.
            ActualVersion.CurrentVersion = this.configParams.RunningVersion;
            ActualVersion.HasVersion = true;

            List<Property> settings = new List<Property>
            {
                ActualVersion,
                // property displaying the hash for the machine identification
                GetProperty("LabelMachineHash", this.configParams.MachineHash, "LabelMachineHash"),
                // property for the server configured
                GetProperty("NameDatabaseServer", this.configParams.SettingsDatabaseServerAddress,
                    "DescriptionDatabaseServer"),
            };

            // property for the log server, expandable to send the logs
            Property LogServer = GetProperty(
                this.configParams.UploadFilteringLogsToElk ? "LabelLogServerELK" : "LabelLogServer",
                new NotifyTaskCompletion<string>(MimicTaskAsync(this.configParams.SettingsLogsServerAddress)),
                "LabelLogServerDescription");
            // The log-sending expander is offered only when the spy proxy is off. A null
            // CurrentVersion and HasLogs mark this row as the logs row rather than the version
            // row.
            LogServer.HasExpander = !this.configParams.SpyProxyEnabled;
            LogServer.CurrentVersion = null;
            LogServer.HasLogs = true;
            settings.Add(LogServer);

            // property for sending the logs interval
            settings.Add(GetProperty("LabelLogServerInterval", this.configParams.UploadFilteringLogsInterval.ToString(),
                "LabelLogServerIntervalDescription"));

            // show the proxy server when the spy proxy is enabled, otherwise the analyzer addresses
            if (this.configParams.SpyProxyEnabled)
            {
                // With the spy proxy on, this single proxy row replaces every analyzer row.
                settings.Add(GetProperty("NameProxyServer", this.configParams.SettingsSpyProxyServerAddress, "DescriptionProxyServer"));
            }
            else
            {
                // for each analyzer address, show an element
                string regstring = @"([a-zA-Z0-9_\-\.\:]+)\:([0-9]{1,5})(s?)\s+([0-9]{1,4})\s+(IT|TI|I|T|S)";
                // Expected form: host or address, a colon, a port of 1–5 digits, an optional "s",
                // whitespace, 1–4 digits, whitespace, then a type code. For example,
                // "host.local:8443s 10 IT" gives group 1 "host.local", group 3 "s" and group 5
                // "IT". The pattern is case-sensitive and unanchored. Because group 1 also accepts
                // colons and is greedy, "a:b:80 1 T" yields the host "a:b".
                Regex regex = new Regex(regstring);
                foreach (String analyzerAddress in this.configParams.ListOfAnalyzerAddresses)
                {
                    MatchCollection regexMatches = regex.Matches(analyzerAddress);
                    // An entry with no match, or with several matches in one string, is logged and
                    // skipped instead of producing a row.
                    if (regexMatches.Count != 1)
                    {
                        Logger.Instance.LoggerError(String.Format("Failed to parse analyzer address {0}", analyzerAddress),
                        "OnLoaded", 242);
                        continue;
                    }

                    GroupCollection groups = regexMatches[0].Groups;
                    // The group count includes group 0, the whole match, so six means the five
                    // capture groups plus the full match.
                    if (groups.Count != 6)
                    {
                        Logger.Instance.LoggerError(String.Format("Failed to parse analyzer address {0}", analyzerAddress),
                        "OnLoaded", 250);
                        continue;
                    }

                    // pick name and description according to the type of analyzer
                    String analyzerType = groups[5].Value.ToLower();
                    string suffix = groups[3].Value.ToLower();
                    // Only a trailing "s" after the port selects the "Encrypted" description
                    // variants.
                    bool isSSL = (suffix == "s");
                    String AnalyzerName = "";
                    string AnalyzerDescription = "";
                    if (analyzerType == "it" || analyzerType == "ti")
                    {
                        AnalyzerName = "NameAnalyzerTypeNameTextImages";
                        AnalyzerDescription = isSSL
                            ? "DescritionAnalyzerTextImagesEncrypted"
                            : "DescritionAnalyzerTextImages";
                    }
                    else if (analyzerType == "t")
                    {
                        AnalyzerName = "NameAnalyzerTypeNameText";
                        AnalyzerDescription = isSSL
                            ? "DescritionAnalyzerTextEncrypted"
                            : "DescritionAnalyzerText";
                    }
                    else if (analyzerType == "i")
                    {
                        AnalyzerName = "NameAnalyzerTypeNameImages";
                        AnalyzerDescription = isSSL
                            ? "DescritionAnalyzerImagesEncrypted"
                            : "DescritionAnalyzerImages";
                    }
                    else if (analyzerType == "s")
                    {
                        AnalyzerName = "NameAnalyzerTypeNameCertificateServer";
                        AnalyzerDescription = isSSL
                            ? "DescriptionAnalyzerCertificateServerEncrypted"
                            : "DescriptionAnalyzerCertificateServer";
                    }
                    else
                    {
                        Logger.Instance.LoggerError(String.Format("Failed to parse analyzer address {0}", analyzerAddress),
                            "OnLoaded", 283);
                    }

                    // Only the host from group 1 is shown. The port, the numeric field and the
                    // type code are reflected only through the chosen name and description keys.
                    settings.Add(GetProperty(AnalyzerName, groups[1].Value, AnalyzerDescription));
                }
            }

            // add the policy update interval
            settings.Add(GetProperty("NamePolicyUpdateInterval",
                this.configParams.SettingsIntervalUpdatePoliciesSeconds.ToString(),
                "DescriptionPolicyUpdateInterval"));

            // add here the poll notifications server
            if (!String.IsNullOrEmpty(this.configParams.PollNotificationsServerAddress) &&
                this.configParams.PollNotificationsInterval > 0)
            {
                // These three rows appear only when the address is non-empty and the interval is
                // positive; a zero or negative interval hides all of them.
                settings.Add(GetProperty("NamePollNotificationsServer",
                    this.configParams.PollNotificationsServerAddress,
                    "DescriptionPollNotificationsServer"));

                settings.Add(GetProperty("NamePollNotificationsInterval",
                    this.configParams.PollNotificationsInterval.ToString(),
                    "DescriptionPollNotificationsInterval"));

                // last communication (is given in seconds, we need to convert it to a timestamp)
                var property = GetProperty("NamePollNotificationsLastCommunication",
                    this.configParams.PollNotificationsLastCommunication,
                            "DescriptionPollNotificationsLastCommunication");
                // The raw value is stored unchanged; this flag tells the Property row to present
                // it as a time rather than as a plain number.
                property.ConvertToSeconds = true;
                settings.Add(property);
            }

            // attach those items
            this.gridSettings.ItemsSource = settings;

            // handling was done!
            this.Loaded -= this.OnLoaded;
        }
        #endregion
    }
}

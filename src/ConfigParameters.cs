/*
 * Bridges a native configuration dialog to a WPF UI by wrapping the native parameter block and the
 * function pointers handed over at construction. The constructor copies the numeric settings and
 * converts every callback pointer into a managed delegate, then starts asynchronous lookups of
 * several main parameters through one of those callbacks. Most string and bool settings are
 * fetched lazily by numeric id through native getters and kept in a dictionary cache, which a few
 * members clear or overwrite; some values are instead read fresh on every access. The stored
 * dialog block pointer is passed to every getter call, so it must stay valid for the object's
 * lifetime.
 */
namespace ManagedWpfUI {
    using System;
    using System.Collections.Generic;
    using System.Runtime.InteropServices;
    using System.Text;
    using ManagedWpfUI.LocalizationNamespace;
    using System.Diagnostics;
    using System.Windows.Data;
    using System.Collections.ObjectModel;
    using System.Threading.Tasks;

    /// <summary>
    /// Holds the cached parameters, the converted native function delegates and the callbacks the
    /// UI invokes; everything depends on the pointers given to the constructor.
    /// </summary>
    class ConfigParameters {

        /// <summary>
        /// Shapes that the native callback pointers are converted to; CallbackGetMainParam_Ptr
        /// takes a caller-owned StringBuilder and its capacity so native code can write the answer
        /// into managed memory.
        /// </summary>
        public delegate int CallbackProfileChange_Ptr(String s1, String s2, String s3, bool b);
        public delegate int CallbackConfigChange_Ptr(int param);
        public delegate int CallbackDownloadVersion_Ptr(String version);
        public delegate int CallbackGetMainParam_Ptr(String paramName, StringBuilder ret, int retSize);

        /// <summary>
        /// Native getters take the dialog block pointer and a numeric parameter id; the buffer
        /// variant reports the needed or used size through its ref argument, which ReadStringParam
        /// relies on for its two-pass read.
        /// </summary>
        private delegate bool GetConfigDialogParamsBuffer_Ptr(IntPtr dialogParams, int paramID, StringBuilder paramValue, ref UInt32 size);
        private delegate bool GetConfigDialogParamsBool_Ptr(IntPtr dialogParams, int paramID, ref bool paramValue);
        private delegate bool SetCulture_Ptr(String culture);

        /// <summary>
        /// Native helpers reached through EncryptMessage, CheckSignature and RandomPubKeyIndex;
        /// GetEncryptedMessage_Ptr follows the same null-buffer size query pattern as the buffer
        /// getter.
        /// </summary>
        private delegate int GetRandomPubKeyIndex_Ptr();
        private delegate bool GetEncryptedMessage_Ptr(String message, int pubKeyIndex, StringBuilder paramValue, ref UInt32 size);
        private delegate bool VerifySignature_Ptr(String message, int pubKeyIndex, String signature);

        private GetConfigDialogParamsBuffer_Ptr GetConfigDialogParamsBuffer;
        private GetConfigDialogParamsBool_Ptr GetConfigDialogParamsBool;
        private SetCulture_Ptr SetCulture;

        private GetRandomPubKeyIndex_Ptr GetRandomPubKeyIndex;
        private GetEncryptedMessage_Ptr GetEncryptedMessage;
        private VerifySignature_Ptr VerifySignature;

        /// <summary>
        /// Native dialog parameter block given to the constructor, passed unchanged as the first
        /// argument of every GetConfigDialogParams call.
        /// </summary>
        private IntPtr pDialogParams;

        /// <summary>
        /// Delegates built from the lpfn pointers in cConfigDialog; they are null until the
        /// constructor assigns them, and GetMainParamAsync depends on CallbackGetMainParam being
        /// set.
        /// </summary>
        public CallbackProfileChange_Ptr CheckProfileAuthentication;
        public CallbackConfigChange_Ptr CallbackControlInternetChange;
        public CallbackProfileChange_Ptr CallbackProfileChange;
        public CallbackConfigChange_Ptr CallbackUpdatePolicies;
        public CallbackConfigChange_Ptr CallbackUpdateUrlLists;
        public CallbackProfileChange_Ptr CallbackDisableDriver;
        public CallbackConfigChange_Ptr CallbackChangeHideUsername;
        public CallbackProfileChange_Ptr CallbackChangeControlPassword;
        public CallbackGetMainParam_Ptr CallbackGetMainParam;
        public CallbackConfigChange_Ptr CallbackUpdateBinaries;
        public CallbackConfigChange_Ptr CallbackSendLogs;

        /// <summary>
        /// Separator between entries of list-valued string parameters, used by the ListOf
        /// properties when splitting.
        /// </summary>
        public const String PIPE_IPC_SEPARATOR = "||(##)||";

        /// <summary>
        /// Cache of values already read from native code, keyed by parameter id; strings are stored
        /// as String and bools boxed as bool?, and entries stay until removed by ControlPassword or
        /// UpdateLastPoliciesModified.
        /// </summary>
        private Dictionary<ConfigParamIDs, Object> configDialogParams = new Dictionary<ConfigParamIDs, Object>();

        /// <summary>
        /// Reads from native code only on the first request for an id; a failed read caches null,
        /// so later calls return null without asking native code again.
        /// </summary>
        private String GetCachedStringParam(ConfigParamIDs id) {
            if (false == this.configDialogParams.ContainsKey(id)) {
                this.configDialogParams.Add(id, this.ReadStringParam(id));
            }

            return this.configDialogParams[id] as String;
        }

        /// <summary>
        /// Same caching as the string version; a failed ReadBoolParam caches a boxed null, and
        /// taking .Value of it throws InvalidOperationException on this and any later access.
        /// </summary>
        private bool GetCachedBoolParam(ConfigParamIDs id) {
            if (false == this.configDialogParams.ContainsKey(id)) {
                this.configDialogParams.Add(id, this.ReadBoolParam(id));
            }

            return (this.configDialogParams[id] as Nullable<bool>).Value;
        }

        /// <summary>
        /// Cached: the first access asks native code and later accesses return that same value.
        /// </summary>
        public bool UserNeedsValidating                 { get { return this.GetCachedBoolParam(ConfigParamIDs.idUserNeedsValidating); } }
        public bool CanChangeProfile                    { get { return this.GetCachedBoolParam(ConfigParamIDs.idCanChangeProfile); } }
        public bool IsPresent_profileNameTranslation    { get { return this.GetCachedBoolParam(ConfigParamIDs.idIsPresent_profileNameTranslation); } }
        /// <summary>
        /// Not cached: each access calls the native getter again, so the current native state is
        /// returned.
        /// </summary>
        public bool IsFilteringDisabled                 { get { return ReadBoolParam(ConfigParamIDs.idIsFilteringDisabled).Value; } }
        public bool CanDisableDriverCompletely          { get { return GetCachedBoolParam(ConfigParamIDs.idCanDisableDriverCompletely); } }
        public bool InternetEnabled                     { get { return ReadBoolParam(ConfigParamIDs.idIsInternetEnabled).Value; } }
        public bool SpyProxyEnabled                     { get { return GetCachedBoolParam(ConfigParamIDs.idIsSpyProxyEnabled); } }
        public bool AllowUiLanguageSelection            { get { return GetCachedBoolParam(ConfigParamIDs.idAllowUiLanguageSelection); } }
        public bool UploadFilteringLogsToElk            { get { return GetCachedBoolParam(ConfigParamIDs.idUploadFilteringLogsToElk); } }

        /// <summary>
        /// The getter caches like other strings, but the setter only replaces the cached entry and
        /// never informs native code, so later reads return the assigned value.
        /// </summary>
        public String ControlPassword                   {
            get { return GetCachedStringParam(ConfigParamIDs.idPassword); }
            set {
                // Removing first makes Add succeed whether or not the id was already cached; Add
                // alone would throw on a duplicate key.
                configDialogParams.Remove(ConfigParamIDs.idPassword);
                Debug.Assert(false == configDialogParams.ContainsKey(ConfigParamIDs.idPassword));
                configDialogParams.Add(ConfigParamIDs.idPassword, value);
                Debug.Assert(configDialogParams.ContainsKey(ConfigParamIDs.idPassword));
            }
        }
        public String AboutUrl                          { get { return GetCachedStringParam(ConfigParamIDs.idAboutUrl); } }

        public String ProfileName                       { get { return GetCachedStringParam(ConfigParamIDs.idProfileName); } }
        public String ClientHash                        { get { return GetCachedStringParam(ConfigParamIDs.idClientHash); } }
        public String ProfilePassword                   { get { return GetCachedStringParam(ConfigParamIDs.idProfilePassword); } }
        public String RunningVersion                    { get { return GetCachedStringParam(ConfigParamIDs.idRunningVersion); } }
        public String MachineHash                       { get { return GetCachedStringParam(ConfigParamIDs.idMachineHash); } }
        public String CaptiveAddress                    { get { return GetCachedStringParam(ConfigParamIDs.idCaptiveAddress); } }

        public String SettingsDatabaseServerAddress     { get { return GetCachedStringParam(ConfigParamIDs.idSettingsDatabaseServerAddress); } }
        public String SettingsLogsServerAddress         { get { return GetCachedStringParam(ConfigParamIDs.idUploadFilteringLogsAddress); } }
        public String SettingsSpyProxyServerAddress     { get { return GetCachedStringParam(ConfigParamIDs.idSettingsSpyProxyServerAddress); } }
        public String Name_profileNameTranslation       { get { return GetCachedStringParam(ConfigParamIDs.idName_profileNameTranslation); } }
        public String Translation_profileNameTranslation{ get { return GetCachedStringParam(ConfigParamIDs.idTranslation_profileNameTranslation); } }
        public String ProviderIcon                      { get { return GetCachedStringParam(ConfigParamIDs.idProviderIcon); } }
        public String PollNotificationsServerAddress    { get { return GetCachedStringParam(ConfigParamIDs.idPollNotificationsServerAddress); } }
        public String ApplicationName                   { get { return GetCachedStringParam(ConfigParamIDs.idApplicationName); } }
        public String AboutNameOverwrite                { get { return GetCachedStringParam(ConfigParamIDs.idAboutNameOverwrite); } }
        public String AboutTrayMenuUrl                  { get { return GetCachedStringParam(ConfigParamIDs.idAboutTrayMenuUrl); } }

        /// <summary>
        /// Runs the native CallbackGetMainParam on a thread pool task so the UI thread is not
        /// blocked while native code answers.
        /// </summary>
        public async Task<String> GetMainParamAsync(String paramName) {

            return await Task<String>.Factory.StartNew(() => {
                const int maxStringLength = 256;
                StringBuilder ret = new StringBuilder(maxStringLength);

                // The native side receives the capacity 256 as retSize and writes into ret; the
                // result is whatever text it left in the builder.
                CallbackGetMainParam.Invoke(paramName, ret, maxStringLength);

                return ret.ToString();
            });
        }

        /// <summary>
        /// Wraps the task started in the constructor for the main notification parameter, so the
        /// value arrives after construction returns.
        /// </summary>
        public NotifyTaskCompletion<String> PollNotificationsLastCommunication {
            get;
            private set;
        }

        /// <summary>
        /// The getter bypasses the cache and asks native code each time, so a value passed to the
        /// setter is reflected by the next read if native code applied it.
        /// </summary>
        public String Culture {
            get {
                return this.ReadStringParam(ConfigParamIDs.idCulture);
            }
            set {
                this.SetCulture.Invoke(value);
            }
        }

        /// <summary>
        /// The raw seconds string is cached; UpdateLastPoliciesModified removes it so the next read
        /// fetches a new value.
        /// </summary>
        public Binding PoliciesLastUpdated {
            get {
                var seconds = this.GetCachedStringParam(ConfigParamIDs.idPoliciesLastUpdated);
                return Utils.SecondsToReadable(seconds);
            }
        }

        /// <summary>
        /// Maps the cached native status text to a localized binding: exactly "OK" gives the
        /// success text, text without '(' gives the generic failure text, and otherwise the
        /// parenthesised part is passed as a format argument.
        /// </summary>
        public Binding PoliciesLastStatus {
            get {
                var strStatus = this.GetCachedStringParam(ConfigParamIDs.idPoliciesLastStatus);

                if (strStatus == "OK") {
                    return new LocExtension("LastPoliciesStatusOK");
                } else {
                    // The first '(' and first ')' bound the detail; for "X(a,b)" idx is 1, idxEnd
                    // is 5, Substring(2, 3) yields "a,b", and the comma replacement turns it into
                    // "a|b".
                    var idx = strStatus.IndexOf('(');
                    if (idx == -1) {
                        return new LocExtension("LastPoliciesStatusFailed");
                    }

                    var idxEnd = strStatus.IndexOf(')');
                    Debug.Assert(-1 != idxEnd && idxEnd > idx);

                    var originalString = strStatus.Substring(idx + 1, idxEnd - idx - 1);
                    originalString = originalString.Replace(',', '|');
                    return new LocExtension("LastPoliciesStatusNotAllOKFormat", originalString);

                }
            }
        }

        /// <summary>
        /// Unlike ReadStringParam, makes a single native call with a fixed 256-character buffer and
        /// no size query; returns null when native code reports failure.
        /// </summary>
        public String StartDebuggerProcess() {
            UInt32 portsCommaSeparated_bufferSize = 256;
            StringBuilder portsCommaSeparated = new StringBuilder((int)portsCommaSeparated_bufferSize);

            // The ref size starts at the buffer capacity so native code knows how much it may
            // write.
            if (false == this.GetConfigDialogParamsBuffer.Invoke(this.pDialogParams, (int)ConfigParamIDs.idStartDebuggerStatus, portsCommaSeparated, ref portsCommaSeparated_bufferSize)) {
                Logger.Instance.LoggerError("Could not obtain config dialog value", "StartDebuggerProcess", 285);
                return null;
            }
            Logger.Instance.LoggerInfo("Got value " + portsCommaSeparated.ToString(), "StartDebuggerProcess", 289);

            return portsCommaSeparated.ToString();
        }

        /// <summary>
        /// Each access builds a new collection from the cached string; for "A||(##)||B||(##)||" the
        /// split yields "A" and "B", with the trailing empty entry dropped by RemoveEmptyEntries.
        /// </summary>
        public ObservableCollection<String> ListOfAntiviruses {
            get {
                String[] splittedAntiviruses = this.GetCachedStringParam(ConfigParamIDs.idListOfAntiviruses).Split(new String[] { ConfigParameters.PIPE_IPC_SEPARATOR }, StringSplitOptions.RemoveEmptyEntries);
                return new ObservableCollection<String>(splittedAntiviruses);
            }
        }

        public ObservableCollection<String> ListOfUsers {
            get {
                String[] splittedUsers = this.GetCachedStringParam(ConfigParamIDs.idListOfUsers).Split(new String[] { ConfigParameters.PIPE_IPC_SEPARATOR }, StringSplitOptions.RemoveEmptyEntries);
                return new ObservableCollection<String>(splittedUsers);
            }
        }
        public ObservableCollection<String> ListOfAnalyzerAddresses {
            get {
                String[] splittedAnalyzers = this.GetCachedStringParam(ConfigParamIDs.idSettingsAnalyzerAddresses).Split(new String[] { ConfigParameters.PIPE_IPC_SEPARATOR }, StringSplitOptions.RemoveEmptyEntries);
                return new ObservableCollection<String>(splittedAnalyzers);
            }
        }

        /// <summary>
        /// Drops both policy cache entries so the next reads of PoliciesLastUpdated and
        /// PoliciesLastStatus query native code again.
        /// </summary>
        public void UpdateLastPoliciesModified() {
            this.configDialogParams.Remove(ConfigParamIDs.idPoliciesLastUpdated);
            this.configDialogParams.Remove(ConfigParamIDs.idPoliciesLastStatus);
        }

        /// <summary>
        /// Mirror of the native parameter block read by Marshal.PtrToStructure; C# structs default
        /// to sequential layout, so field order and types must match the native side exactly, or
        /// every later field is read from the wrong offset.
        /// </summary>
        public struct cConfigDialog {
            public IntPtr lpfnCheckProfileAuthentication;
            public IntPtr lpfnCallbackControlInternetChange;
            public IntPtr lpfnCallbackProfileChange;
            public IntPtr lpfnCallbackUpdatePolicies;
            public IntPtr lpfnCallbackUpdateUrlLists;
            public IntPtr lpfnCallbackDisableDriver;
            public IntPtr lpfnCallbackChangeHideUsername;
            public IntPtr lpfnCallbackControlPasswordChange;
            public IntPtr lpfnCallbackGetMainParam;
            public IntPtr lpfnCallbackUpdateBinaries;
            public IntPtr lpfnCallbackSendLogs;
            
            /// <summary>
            /// The constructor copies these int fields and startPage into properties once; later
            /// native changes to them are not seen.
            /// </summary>
            public int captiveRefreshInterval;

            public int hideUsernameInLogs;
            public int urlListsDownloadStatus;
            public int policyRefreshStatus;

            public int settingsIntervalUpdatePoliciesSeconds;
            public int systemDisableDriverInterval;
            public int blockConnectionsOnAuthFailure;
            public int errorHandlerLogLevel;
            public ConfigDialogPage startPage;
            public int pollNotificationsInterval;
            public int forceUIRenderingMode;
            public int isArchitectureArm;
            public int windowsVersion;
            public int uploadFilteringLogsInterval;

            public IntPtr appWinHandle;

            /// <summary>
            /// Bool-like flags held as int; the properties in this class obtain these settings
            /// through the native bool getter by id instead.
            /// </summary>
            public int userNeedsValidating;
            public int canChangeProfile;
            public int isPresent_profileNameTranslation;
            public int allowUiLanguageSelection;
            public int uploadFilteringLogsToElk;

            /// <summary>
            /// Pointers to native text; the matching string properties obtain these values through
            /// the native buffer getter by id instead.
            /// </summary>
            public IntPtr password;
            public IntPtr clientHash;
            public IntPtr profileName;
            public IntPtr profilePassword;
            public IntPtr latestVersion;
            public IntPtr machineHash;
            public IntPtr captiveAddress;
            public IntPtr aboutPageUrl;
            public IntPtr settingsDatabaseServerAddress;
            public IntPtr settingsSpyProxyServerAddress;

            public IntPtr name_profileNameTranslation;
            public IntPtr translation_profileNameTranslation;
            public IntPtr providerIcon;
            public IntPtr settingsPollNotificationsServerAddress;
            public IntPtr applicationName;
            public IntPtr settingsUploadFilteringLogsAddress;
            public IntPtr aboutNameOverwrite;
            public IntPtr aboutTrayMenuUrl;

            public IntPtr listOfUsers;
            public IntPtr listOfAntiviruses;
            public IntPtr settingsAnalyzerAddresses;
        }

        /// <summary>
        /// Set once in the constructor from the marshalled block and never refreshed.
        /// </summary>
        public int SettingsIntervalUpdatePoliciesSeconds    { get; private set; }
        public int CaptiveRefreshInterval                   { get; private set; }
        /// <summary>
        /// Each of these wraps a GetMainParamAsync task started at the end of the constructor.
        /// </summary>
        public NotifyTaskCompletion<String> HideUsernameInLogs {
            get;
            private set;
        }
        public NotifyTaskCompletion<String> UrlListsDownloadStatus {
            get;
            private set;
        }
        public NotifyTaskCompletion<String> PolicyRefreshStatus {
            get;
            private set;
        }
        public NotifyTaskCompletion<String> LatestVersion {
            get;
            private set;
        }
        public int SystemDisableDriverInterval              { get; private set; }
        public int BlockConnectionsOnAuthFailure            { get; private set; }
        public int PollNotificationsInterval                { get; private set; }
        public int ForceUIRenderingMode                     { get; private set; }
        public int IsArchitectureArm                        { get; private set; }
        public int WindowsVersion                           { get; private set; }
        public int UploadFilteringLogsInterval              { get; private set; }
        public ConfigDialogPage StartPage                   { get; private set; }

        /// <summary>
        /// Not read from native data; the UI assigns this itself.
        /// </summary>
        public bool IsLanguageRightToLeft { get; set; }

        /// <summary>
        /// The order matters: the block pointer and log level are set before any logging or getter
        /// call, and the async lookups come last because they invoke CallbackGetMainParam.
        /// </summary>
        public ConfigParameters(IntPtr dialogParams_ptr, IntPtr getParamsBuffer_ptr, IntPtr getParamsBool_ptr, IntPtr setCulture_ptr, IntPtr getRandomPKIndex_ptr, IntPtr getEncMsg_ptr, IntPtr verifySignature_ptr) {

            this.pDialogParams = dialogParams_ptr;

            // Copies the native struct into managed memory once; only the copy's numeric fields
            // and function pointers are used here.
            cConfigDialog dialogParams = (cConfigDialog)Marshal.PtrToStructure(dialogParams_ptr, typeof(cConfigDialog));

            // The numeric value from native code is cast directly to the logger's level enum, so
            // both sides must agree on the numbering.
            Logger.Instance.LogLevel = (Logger.IC_LOG_LEVEL)(dialogParams.errorHandlerLogLevel);
            Logger.Instance.LoggerInfo("got i errorHandlerLogLevel " + dialogParams.errorHandlerLogLevel.ToString(),      ".ctor", 361);

            // Converts raw native function pointers into callable delegates; the pointers must
            // stay valid as long as this object is used.
            GetConfigDialogParamsBuffer     = (GetConfigDialogParamsBuffer_Ptr)Marshal.GetDelegateForFunctionPointer(getParamsBuffer_ptr, typeof(GetConfigDialogParamsBuffer_Ptr));
            GetConfigDialogParamsBool       = (GetConfigDialogParamsBool_Ptr)Marshal.GetDelegateForFunctionPointer(getParamsBool_ptr, typeof(GetConfigDialogParamsBool_Ptr));
            SetCulture                      = (SetCulture_Ptr)Marshal.GetDelegateForFunctionPointer(setCulture_ptr, typeof(SetCulture_Ptr));
            GetRandomPubKeyIndex            = (GetRandomPubKeyIndex_Ptr)Marshal.GetDelegateForFunctionPointer(getRandomPKIndex_ptr, typeof(GetRandomPubKeyIndex_Ptr));
            GetEncryptedMessage             = (GetEncryptedMessage_Ptr)Marshal.GetDelegateForFunctionPointer(getEncMsg_ptr, typeof(GetEncryptedMessage_Ptr));
            VerifySignature                 = (VerifySignature_Ptr)Marshal.GetDelegateForFunctionPointer(verifySignature_ptr, typeof(VerifySignature_Ptr));

            Logger.Instance.LoggerInfo("Functions has been assigned successfully.", ".ctor", 376);


            // Each value is logged before it is stored, so the log shows what native code
            // supplied.
            Logger.Instance.LoggerInfo("got i captiveRefreshInterval " + dialogParams.captiveRefreshInterval.ToString(),                                                          ".ctor", 384);
            this.CaptiveRefreshInterval                     = dialogParams.captiveRefreshInterval;
            Logger.Instance.LoggerInfo("got i settingsIntervalUpdatePoliciesSeconds " + dialogParams.settingsIntervalUpdatePoliciesSeconds.ToString(),                              ".ctor", 387);
            this.SettingsIntervalUpdatePoliciesSeconds      = dialogParams.settingsIntervalUpdatePoliciesSeconds;
            Logger.Instance.LoggerInfo("got i systemDisableDriverInterval " + dialogParams.systemDisableDriverInterval.ToString(),                                                    ".ctor", 390);
            this.SystemDisableDriverInterval                = dialogParams.systemDisableDriverInterval;
            Logger.Instance.LoggerInfo("got i blockConnectionsOnAuthFailure " + dialogParams.blockConnectionsOnAuthFailure.ToString(),                                                ".ctor", 393);
            this.BlockConnectionsOnAuthFailure              = dialogParams.blockConnectionsOnAuthFailure;
            Logger.Instance.LoggerInfo("got i pollNotificationsInterval " + dialogParams.pollNotificationsInterval.ToString(),                                                          ".ctor", 396);
            this.PollNotificationsInterval                  = dialogParams.pollNotificationsInterval;
            Logger.Instance.LoggerInfo("got i forceUIRenderingMode " + dialogParams.forceUIRenderingMode.ToString(),                                                                    ".ctor", 399);
            this.ForceUIRenderingMode                       = dialogParams.forceUIRenderingMode;
            Logger.Instance.LoggerInfo("got i isArchitectureArm " + dialogParams.isArchitectureArm.ToString(),                                                                          ".ctor", 402);
            this.IsArchitectureArm                          = dialogParams.isArchitectureArm;
            Logger.Instance.LoggerInfo("got i windowsVersion " + dialogParams.windowsVersion.ToString(),                                                                                ".ctor", 405);
            this.WindowsVersion                             = dialogParams.windowsVersion;
            Logger.Instance.LoggerInfo("got i uploadFilteringLogsInterval " + dialogParams.uploadFilteringLogsInterval.ToString(),                                                      ".ctor", 408);
            this.UploadFilteringLogsInterval                = dialogParams.uploadFilteringLogsInterval;
            Logger.Instance.LoggerInfo("got i startPage " + dialogParams.startPage.ToString(),                                                                                          ".ctor", 411);
            this.StartPage                                  = dialogParams.startPage;


            // Several callbacks share CallbackProfileChange_Ptr or CallbackConfigChange_Ptr, so
            // the struct field chosen for each delegate decides which native function a UI action
            // reaches.
            this.CheckProfileAuthentication                 = (CallbackProfileChange_Ptr)Marshal.GetDelegateForFunctionPointer(dialogParams.lpfnCheckProfileAuthentication,    typeof(CallbackProfileChange_Ptr));
            this.CallbackControlInternetChange              = (CallbackConfigChange_Ptr)Marshal.GetDelegateForFunctionPointer(dialogParams.lpfnCallbackControlInternetChange, typeof(CallbackConfigChange_Ptr));
            this.CallbackProfileChange                      = (CallbackProfileChange_Ptr)Marshal.GetDelegateForFunctionPointer(dialogParams.lpfnCallbackProfileChange,         typeof(CallbackProfileChange_Ptr));
            this.CallbackUpdatePolicies                     = (CallbackConfigChange_Ptr)Marshal.GetDelegateForFunctionPointer(dialogParams.lpfnCallbackUpdatePolicies,        typeof(CallbackConfigChange_Ptr));
            this.CallbackUpdateUrlLists                     = (CallbackConfigChange_Ptr)Marshal.GetDelegateForFunctionPointer(dialogParams.lpfnCallbackUpdateUrlLists,        typeof(CallbackConfigChange_Ptr));
            this.CallbackDisableDriver                      = (CallbackProfileChange_Ptr)Marshal.GetDelegateForFunctionPointer(dialogParams.lpfnCallbackDisableDriver,         typeof(CallbackProfileChange_Ptr));
            this.CallbackChangeHideUsername                 = (CallbackConfigChange_Ptr)Marshal.GetDelegateForFunctionPointer(dialogParams.lpfnCallbackChangeHideUsername,    typeof(CallbackConfigChange_Ptr));
            this.CallbackChangeControlPassword              = (CallbackProfileChange_Ptr)Marshal.GetDelegateForFunctionPointer(dialogParams.lpfnCallbackControlPasswordChange, typeof(CallbackProfileChange_Ptr));
            this.CallbackGetMainParam                       = (CallbackGetMainParam_Ptr)Marshal.GetDelegateForFunctionPointer(dialogParams.lpfnCallbackGetMainParam,          typeof(CallbackGetMainParam_Ptr));
            this.CallbackUpdateBinaries                     = (CallbackConfigChange_Ptr)Marshal.GetDelegateForFunctionPointer(dialogParams.lpfnCallbackUpdateBinaries,        typeof(CallbackConfigChange_Ptr));
            this.CallbackSendLogs                           = (CallbackConfigChange_Ptr)Marshal.GetDelegateForFunctionPointer(dialogParams.lpfnCallbackSendLogs,              typeof(CallbackConfigChange_Ptr));


            // Starts five native lookups in parallel; the string keys are passed to
            // CallbackGetMainParam unchanged.
            this.PollNotificationsLastCommunication         = new NotifyTaskCompletion<String>(GetMainParamAsync("main_notification_last_update_seconds"));
            this.HideUsernameInLogs                         = new NotifyTaskCompletion<String>(GetMainParamAsync("policy_logs_hide_user"));
            this.UrlListsDownloadStatus                     = new NotifyTaskCompletion<String>(GetMainParamAsync("main_version_urllists_status"));
            this.PolicyRefreshStatus                        = new NotifyTaskCompletion<String>(GetMainParamAsync("main_policy_refresh_status"));
            this.LatestVersion                              = new NotifyTaskCompletion<String>(GetMainParamAsync("main_version_updated"));
        }

        /// <summary>
        /// Two-pass read: the first call gets the required size, then a builder of that capacity is
        /// filled by the second call; returns null if either call fails.
        /// </summary>
        private String ReadStringParam(ConfigParamIDs paramID) {
            UInt32 bufferSize = 0; // because we have null we query the size that the buffer needs
            
            if (false == this.GetConfigDialogParamsBuffer.Invoke(this.pDialogParams, (int)paramID, null, ref bufferSize)) {
                Logger.Instance.LoggerError("could not determine buffer size", "ReadStringParam", 454);
                return null;
            }

            // The builder's capacity is taken from the size native code reported in the first
            // pass.
            StringBuilder ret = new StringBuilder((int)bufferSize);
            
            if (false == this.GetConfigDialogParamsBuffer.Invoke(this.pDialogParams, (int)paramID, ret, ref bufferSize)) {
                Logger.Instance.LoggerError("could not obtain config dialog value", "ReadStringParam", 460);
                return null;
            }
            // Password values are masked in the log, while every other parameter is logged in
            // full.
            bool isSecret = paramID == ConfigParamIDs.idPassword || paramID == ConfigParamIDs.idProfilePassword;
            Logger.Instance.LoggerInfo("got value " + (isSecret ? "<hidden>" : ret.ToString()), "ReadStringParam", 464);

            return ret.ToString();
        }

        /// <summary>
        /// Returns null when native code reports failure, otherwise the bool it wrote; callers
        /// using .Value throw on the null case.
        /// </summary>
        private bool? ReadBoolParam(ConfigParamIDs paramID) {
            bool ret = false;

            if (false == this.GetConfigDialogParamsBool.Invoke(this.pDialogParams, (int)paramID, ref ret)) {
                Logger.Instance.LoggerError("could not obtain config dialog value", "ReadBoolParam", 473);
                return null;
            }
            Logger.Instance.LoggerInfo("got value " + ret.ToString(), "ReadBoolParam", 477);

            return ret;
        }

        /// <summary>
        /// Passes straight through to native code and logs the index it returns.
        /// </summary>
        public int RandomPubKeyIndex() {
            int ret = this.GetRandomPubKeyIndex.Invoke();
            Logger.Instance.LoggerInfo("got value " + ret.ToString(), "RandomPubKeyIndex", 484);

            return ret;
        }

        /// <summary>
        /// Uses the same two-pass size query and fill as ReadStringParam, returning null if either
        /// native call fails.
        /// </summary>
        public String EncryptMessage(String message, int pubkeyIndex) {
            UInt32 bufferSize = 0; // because we have null we query the size that the buffer needs

            if (false == this.GetEncryptedMessage.Invoke(message, pubkeyIndex, null, ref bufferSize)) {
                Logger.Instance.LoggerError("could not determine buffer size", "EncryptMessage", 493);
                return null;
            }

            StringBuilder ret = new StringBuilder((int)bufferSize);

            if (false == this.GetEncryptedMessage.Invoke(message, pubkeyIndex, ret, ref bufferSize)) {
                Logger.Instance.LoggerError("could not obtain config dialog value", "EncryptMessage", 499);
                return null;
            }
            // The encrypted result is logged in full before it is returned.
            Logger.Instance.LoggerInfo("got value " + ret.ToString(), "EncryptMessage", 503);

            return ret.ToString();
        }

        /// <summary>
        /// Passes message, key index and signature to native code and returns its verdict unchanged
        /// after logging it.
        /// </summary>
        public bool CheckSignature(String message, int pubkeyIndex, String signature) {
            bool ret = this.VerifySignature.Invoke(message, pubkeyIndex, signature);
            Logger.Instance.LoggerInfo("got value " + ret.ToString(), "CheckSignature", 510);

            return ret;
        }
    }
}

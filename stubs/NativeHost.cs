// Stand-in for the native filtering client: it does the host's part of the settings dialog. It lays
// out the cConfigDialog struct in unmanaged memory, hands out its getters and callbacks as function
// pointers, answers from its tables and records what it was asked.
namespace NativeHostStandIn
{
    using System;
    using System.Collections.Concurrent;
    using System.Collections.Generic;
    using System.Reflection;
    using System.Runtime.InteropServices;
    using System.Security.Cryptography;
    using System.Text;
    using ManagedWpfUI;

    internal sealed class NativeHost : IDisposable
    {
        private delegate bool GetBufferParam(IntPtr dialogParams, int paramID, StringBuilder paramValue, ref UInt32 size);
        private delegate bool GetBoolParam(IntPtr dialogParams, int paramID, ref bool value);
        private delegate bool SetCultureFunction(String culture);
        private delegate int GetRandomPubKeyIndexFunction();
        private delegate bool GetEncryptedMessageFunction(String message, int pubKeyIndex, StringBuilder paramValue, ref UInt32 size);
        private delegate bool VerifySignatureFunction(String message, int pubKeyIndex, String signature);

        [DllImport("user32.dll")]
        private static extern IntPtr GetActiveWindow();

        [DllImport("user32.dll")]
        private static extern bool PostMessage(IntPtr hWnd, int msg, IntPtr wParam, IntPtr lParam);

        /// <summary>The host's values: the struct's numbers, the string and bool parameters, the main parameters.</summary>
        public ConfigParameters.cConfigDialog Dialog;
        public readonly Dictionary<ConfigParamIDs, string> Strings = new Dictionary<ConfigParamIDs, string>();
        public readonly Dictionary<ConfigParamIDs, bool> Bools = new Dictionary<ConfigParamIDs, bool>();
        public readonly Dictionary<string, string> MainParams = new Dictionary<string, string>();
        /// <summary>What each callback returns, by its name; 1 where none is given.</summary>
        public readonly Dictionary<string, int> Results = new Dictionary<string, int>();
        /// <summary>Every request, as "Name(arguments)", in the order asked.</summary>
        public readonly ConcurrentQueue<string> Calls = new ConcurrentQueue<string>();

        private readonly RSA[] keys = { RSA.Create(), RSA.Create() };
        private readonly Random random = new Random();
        private readonly List<Delegate> alive = new List<Delegate>();

        public IntPtr DialogParams { get; private set; }
        public IntPtr GetParamsBuffer { get; private set; }
        public IntPtr GetParamsBool { get; private set; }
        public IntPtr SetCulture { get; private set; }
        public IntPtr GetRandomPubKeyIndex { get; private set; }
        public IntPtr GetEncryptedMessage { get; private set; }
        public IntPtr VerifySignature { get; private set; }

        /// <summary>
        /// Lays the struct out in unmanaged memory, with the callbacks' pointers, and makes the
        /// getters' pointers. Call it once the tables are filled.
        /// </summary>
        public void Build()
        {
            this.Dialog.lpfnCheckProfileAuthentication = this.Pointer<ConfigParameters.CallbackProfileChange_Ptr>((profile, user, password, b) => this.Record("CheckProfileAuthentication", profile, user));
            this.Dialog.lpfnCallbackControlInternetChange = this.Pointer<ConfigParameters.CallbackConfigChange_Ptr>(block => this.ControlInternetChange(block));
            this.Dialog.lpfnCallbackProfileChange = this.Pointer<ConfigParameters.CallbackProfileChange_Ptr>((profile, user, password, b) => this.ProfileChange(profile, user, password));
            this.Dialog.lpfnCallbackUpdatePolicies = this.Pointer<ConfigParameters.CallbackConfigChange_Ptr>(p => this.Progress("UpdatePolicies", ConfigDialogStart.WM_DOWNLOAD_DB_PROGRESS, 100, 100));
            this.Dialog.lpfnCallbackUpdateUrlLists = this.Pointer<ConfigParameters.CallbackConfigChange_Ptr>(p => this.Progress("UpdateUrlLists", ConfigDialogStart.WM_DOWNLOAD_URL_LIST_PROGRESS, 100, 100));
            this.Dialog.lpfnCallbackDisableDriver = this.Pointer<ConfigParameters.CallbackProfileChange_Ptr>((s1, s2, s3, b) => this.Record("DisableDriver", s1, s2));
            this.Dialog.lpfnCallbackChangeHideUsername = this.Pointer<ConfigParameters.CallbackConfigChange_Ptr>(state => this.ChangeHideUsername(state));
            this.Dialog.lpfnCallbackControlPasswordChange = this.Pointer<ConfigParameters.CallbackProfileChange_Ptr>((newPassword, oldPassword, s3, b) => this.ChangeControlPassword(newPassword, oldPassword));
            this.Dialog.lpfnCallbackGetMainParam = this.Pointer<ConfigParameters.CallbackGetMainParam_Ptr>((name, ret, retSize) => this.GetMainParam(name, ret, retSize));
            this.Dialog.lpfnCallbackUpdateBinaries = this.Pointer<ConfigParameters.CallbackConfigChange_Ptr>(p => this.Progress("UpdateBinaries", ConfigDialogStart.WM_UPDATE_BINARIES_PROGRESS, (int)RpcServerReturn.RPC_GET_BINARIES_LATEST_VERSION, -1));
            this.Dialog.lpfnCallbackSendLogs = this.Pointer<ConfigParameters.CallbackConfigChange_Ptr>(p => this.Progress("SendLogs", ConfigDialogStart.WM_SEND_LOGS_PROGRESS, 10, 10));

            this.DialogParams = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(ConfigParameters.cConfigDialog)));
            Marshal.StructureToPtr(this.Dialog, this.DialogParams, false);

            this.GetParamsBuffer = this.Pointer("GetConfigDialogParamsBuffer_Ptr", new GetBufferParam(this.ReadString));
            this.GetParamsBool = this.Pointer("GetConfigDialogParamsBool_Ptr", new GetBoolParam(this.ReadBool));
            this.SetCulture = this.Pointer("SetCulture_Ptr", new SetCultureFunction(culture => { this.Record("SetCulture", culture); this.Strings[ConfigParamIDs.idCulture] = culture; return true; }));
            this.GetRandomPubKeyIndex = this.Pointer("GetRandomPubKeyIndex_Ptr", new GetRandomPubKeyIndexFunction(() => this.random.Next(this.keys.Length)));
            this.GetEncryptedMessage = this.Pointer("GetEncryptedMessage_Ptr", new GetEncryptedMessageFunction(this.Encrypt));
            this.VerifySignature = this.Pointer("VerifySignature_Ptr", new VerifySignatureFunction(this.Verify));
        }

        /// <summary>The host's part of the start: shows the dialog and returns when it closes.</summary>
        public bool? ShowConfigDialog()
        {
            return ConfigDialogStart.ShowConfigDialog(this.DialogParams, this.GetParamsBuffer, this.GetParamsBool, this.SetCulture, this.GetRandomPubKeyIndex, this.GetEncryptedMessage, this.VerifySignature);
        }

        /// <summary>What the server holding the private key reads from an encrypted message.</summary>
        public string Decrypt(string base64, int pubKeyIndex)
        {
            return Encoding.UTF8.GetString(this.keys[pubKeyIndex].Decrypt(Convert.FromBase64String(base64), RSAEncryptionPadding.Pkcs1));
        }

        /// <summary>A signature the server holding the private key makes.</summary>
        public string Sign(string message, int pubKeyIndex)
        {
            return Convert.ToBase64String(this.keys[pubKeyIndex].SignData(Encoding.UTF8.GetBytes(message), HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1));
        }

        public void Dispose()
        {
            Marshal.FreeHGlobal(this.DialogParams);
            this.DialogParams = IntPtr.Zero;
        }

        private IntPtr Pointer<T>(T function) where T : Delegate
        {
            this.alive.Add(function);
            return Marshal.GetFunctionPointerForDelegate(function);
        }

        /// <summary>
        /// Mono turns a pointer made from a delegate back into that same delegate, so a getter's
        /// pointer is made from a delegate of the private type that ConfigParameters casts it to.
        /// </summary>
        private IntPtr Pointer(string typeName, Delegate function)
        {
            var type = typeof(ConfigParameters).GetNestedType(typeName, BindingFlags.NonPublic);
            return this.Pointer(Delegate.CreateDelegate(type, function.Target, function.Method));
        }

        private int Record(string name, params object[] arguments)
        {
            this.Calls.Enqueue(name + "(" + string.Join(",", arguments) + ")");
            int result;
            return this.Results.TryGetValue(name, out result) ? result : 1;
        }

        /// <summary>The size protocol: a null buffer asks for the size, then the buffer is filled.</summary>
        private bool FillBuffer(string value, StringBuilder buffer, ref UInt32 size)
        {
            if (value == null)
            {
                return false;
            }
            if (buffer == null)
            {
                size = (UInt32)value.Length + 1;
                return true;
            }
            buffer.Append(value);
            return true;
        }

        private bool ReadString(IntPtr dialogParams, int paramID, StringBuilder buffer, ref UInt32 size)
        {
            string value;
            if (buffer == null)
            {
                // One request: the size query that the fill follows.
                this.Calls.Enqueue("ReadString(" + (ConfigParamIDs)paramID + ")");
            }
            return dialogParams == this.DialogParams && this.Strings.TryGetValue((ConfigParamIDs)paramID, out value) && this.FillBuffer(value, buffer, ref size);
        }

        private bool ReadBool(IntPtr dialogParams, int paramID, ref bool value)
        {
            this.Calls.Enqueue("ReadBool(" + (ConfigParamIDs)paramID + ")");
            return dialogParams == this.DialogParams && this.Bools.TryGetValue((ConfigParamIDs)paramID, out value);
        }

        private int ControlInternetChange(int block)
        {
            int result = this.Record("ControlInternetChange", block);
            if (result != 0)
            {
                this.Bools[ConfigParamIDs.idIsInternetEnabled] = block == 0;
            }
            return result;
        }

        private int ProfileChange(string profile, string user, string password)
        {
            int result = this.Record("ProfileChange", profile, user);
            if (result > 0)
            {
                this.Strings[ConfigParamIDs.idClientHash] = profile;
                this.Strings[ConfigParamIDs.idProfileName] = user;
                this.Strings[ConfigParamIDs.idProfilePassword] = password;
            }
            return result;
        }

        private int ChangeHideUsername(int state)
        {
            int result = this.Record("ChangeHideUsername", state);
            if (result > 0)
            {
                this.MainParams["policy_logs_hide_user"] = state.ToString();
            }
            return result;
        }

        private int ChangeControlPassword(string newPassword, string oldPassword)
        {
            string current;
            this.Strings.TryGetValue(ConfigParamIDs.idPassword, out current);
            int result = oldPassword == current ? this.Record("ChangeControlPassword") : 0;
            if (result != 0)
            {
                this.Strings[ConfigParamIDs.idPassword] = newPassword;
            }
            return result;
        }

        private int GetMainParam(string name, StringBuilder ret, int retSize)
        {
            string value;
            this.Record("GetMainParam", name);
            this.MainParams.TryGetValue(name, out value);
            value = value ?? "";
            ret.Append(value.Length < retSize ? value : value.Substring(0, retSize - 1));
            return value.Length;
        }

        /// <summary>
        /// Accepts the request and, on Windows, reports it finished to the dialog window, which is
        /// the active window of the thread that asked.
        /// </summary>
        private int Progress(string name, int message, int wParam, int lParam)
        {
            int result = this.Record(name);
            if (result > 0 && Environment.OSVersion.Platform == PlatformID.Win32NT)
            {
                PostMessage(GetActiveWindow(), message, new IntPtr(wParam), new IntPtr(lParam));
            }
            return result;
        }

        private bool Encrypt(string message, int pubKeyIndex, StringBuilder buffer, ref UInt32 size)
        {
            this.Calls.Enqueue("Encrypt(" + pubKeyIndex + ")");
            if (pubKeyIndex < 0 || pubKeyIndex >= this.keys.Length)
            {
                return false;
            }
            var encrypted = this.keys[pubKeyIndex].Encrypt(Encoding.UTF8.GetBytes(message), RSAEncryptionPadding.Pkcs1);
            return this.FillBuffer(Convert.ToBase64String(encrypted), buffer, ref size);
        }

        private bool Verify(string message, int pubKeyIndex, string signature)
        {
            this.Calls.Enqueue("Verify(" + pubKeyIndex + ")");
            return pubKeyIndex >= 0 && pubKeyIndex < this.keys.Length &&
                this.keys[pubKeyIndex].VerifyData(Encoding.UTF8.GetBytes(message), Convert.FromBase64String(signature), HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
        }
    }
}

// Logger is one instance and ConfigParameters sets its level, so the tests run one at a time.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace ManagedWpfUI.Tests
{
    using System;
    using System.Linq;
    using System.Reflection;
    using NativeHostStandIn;
    using Xunit;

    /// <summary>
    /// xUnit creates a new instance of this class for each test and calls Dispose after it, so
    /// every test gets its own NativeHost with empty Strings, Bools, MainParams and Calls.
    /// </summary>
    public class ConfigParametersTests : IDisposable
    {
        private readonly NativeHost host = new NativeHost();

        /// <summary>
        /// Tests fill the host before calling this, because Build runs here. Values a test changes
        /// afterwards show whether ConfigParameters reads the host again or keeps what it first
        /// got. The log level goes on the dialog struct before Build so that the ConfigParameters
        /// constructor turns logging off.
        /// </summary>
        private ConfigParameters Start()
        {
            this.host.Dialog.errorHandlerLogLevel = (int)Logger.IC_LOG_LEVEL.IC_LOG_LEVEL_OFF;
            this.host.Build();
            return new ConfigParameters(this.host.DialogParams, this.host.GetParamsBuffer, this.host.GetParamsBool, this.host.SetCulture,
                this.host.GetRandomPubKeyIndex, this.host.GetEncryptedMessage, this.host.VerifySignature);
        }

        /// <summary>
        /// Counts how often the host logged a given call, such as "ReadString(idProfileName)". A
        /// count of 1 after several property reads proves the later reads came from the cache.
        /// </summary>
        private int Asked(string call)
        {
            return this.host.Calls.Count(c => c == call);
        }

        public void Dispose()
        {
            this.host.Dispose();
        }

        /// <summary>
        /// idMachineHash is never set before Start, so its first read fails. The test expects that
        /// null to be kept even after the host gains a value, with no second host read.
        /// </summary>
        [Fact]
        public void StringParametersAreReadOnceAndAFailedReadStaysNull()
        {
            this.host.Strings[ConfigParamIDs.idProfileName] = "alice";
            var config = this.Start();

            Assert.Equal("alice", config.ProfileName);
            this.host.Strings[ConfigParamIDs.idProfileName] = "bob";
            Assert.Equal("alice", config.ProfileName);
            Assert.Equal(1, this.Asked("ReadString(idProfileName)"));

            Assert.Null(config.MachineHash);
            this.host.Strings[ConfigParamIDs.idMachineHash] = "later";
            Assert.Null(config.MachineHash);
            Assert.Equal(1, this.Asked("ReadString(idMachineHash)"));
        }

        /// <summary>
        /// SpyProxyEnabled is never set before Start. It still throws after the host gains the
        /// value, so the failed read is not answered with the new value.
        /// </summary>
        [Fact]
        public void BoolParametersAreCachedAndAFailedReadThrowsEveryTime()
        {
            this.host.Bools[ConfigParamIDs.idCanChangeProfile] = true;
            this.host.Bools[ConfigParamIDs.idIsInternetEnabled] = true;
            var config = this.Start();

            Assert.True(config.CanChangeProfile);
            this.host.Bools[ConfigParamIDs.idCanChangeProfile] = false;
            Assert.True(config.CanChangeProfile);

            // Internet state is not cached: a change the host makes is seen at once.
            this.host.Bools[ConfigParamIDs.idIsInternetEnabled] = false;
            Assert.False(config.InternetEnabled);

            Assert.Throws<InvalidOperationException>(() => config.SpyProxyEnabled);
            this.host.Bools[ConfigParamIDs.idIsSpyProxyEnabled] = true;
            Assert.Throws<InvalidOperationException>(() => config.SpyProxyEnabled);
        }

        /// <summary>
        /// "alice", two separators, "bob" gives two items, and a trailing separator adds no empty
        /// item. "av|one" stays whole, so the separator is not a lone pipe. An empty string gives
        /// an empty list.
        /// </summary>
        [Fact]
        public void ListsAreSplitOnTheSeparatorWithoutEmptyItems()
        {
            var separator = ConfigParameters.PIPE_IPC_SEPARATOR;
            this.host.Strings[ConfigParamIDs.idListOfUsers] = "alice" + separator + separator + "bob";
            this.host.Strings[ConfigParamIDs.idListOfAntiviruses] = "av|one" + separator;
            this.host.Strings[ConfigParamIDs.idSettingsAnalyzerAddresses] = "";
            var config = this.Start();

            Assert.Equal(new[] { "alice", "bob" }, config.ListOfUsers);
            Assert.Equal(new[] { "av|one" }, config.ListOfAntiviruses);
            Assert.Empty(config.ListOfAnalyzerAddresses);
        }

        /// <summary>
        /// The setter keeps the new value in ConfigParameters. Only the first get asks the host.
        /// </summary>
        [Fact]
        public void AChangedControlPasswordIsKeptWithoutAskingTheHost()
        {
            this.host.Strings[ConfigParamIDs.idPassword] = "old";
            var config = this.Start();

            Assert.Equal("old", config.ControlPassword);
            config.ControlPassword = "new";
            Assert.Equal("new", config.ControlPassword);
            Assert.Equal(1, this.Asked("ReadString(idPassword)"));
        }

        /// <summary>
        /// The host value moves from 100 to 200. The cached read keeps 100 until
        /// UpdateLastPoliciesModified, then returns 200.
        /// </summary>
        [Fact]
        public void UpdateLastPoliciesModifiedMakesTheNextReadAskTheHost()
        {
            this.host.Strings[ConfigParamIDs.idPoliciesLastUpdated] = "100";
            var config = this.Start();
            // PoliciesLastUpdated returns a WPF binding, so its cached read is called directly.
            var read = typeof(ConfigParameters).GetMethod("GetCachedStringParam", BindingFlags.NonPublic | BindingFlags.Instance);
            Func<object> lastUpdated = () => read.Invoke(config, new object[] { ConfigParamIDs.idPoliciesLastUpdated });

            Assert.Equal("100", lastUpdated());
            this.host.Strings[ConfigParamIDs.idPoliciesLastUpdated] = "200";
            Assert.Equal("100", lastUpdated());
            config.UpdateLastPoliciesModified();
            Assert.Equal("200", lastUpdated());
        }

        /// <summary>
        /// The setter goes to the host's SetCulture callback, which the host logs as
        /// "SetCulture(he-IL)". The following get returns the new value.
        /// </summary>
        [Fact]
        public void CultureIsReadEachTimeAndSetThroughTheHost()
        {
            this.host.Strings[ConfigParamIDs.idCulture] = "en-US";
            var config = this.Start();

            Assert.Equal("en-US", config.Culture);
            config.Culture = "he-IL";
            Assert.Contains("SetCulture(he-IL)", this.host.Calls);
            Assert.Equal("he-IL", config.Culture);
        }

        /// <summary>
        /// The index must be 0 or 1, the host's key range. EncryptMessage gives null for the key
        /// index 7. A signature the host made for "message" must fail for "messages".
        /// </summary>
        [Fact]
        public void MessagesAreEncryptedAndSignaturesCheckedWithTheHostKeys()
        {
            var config = this.Start();
            int index = config.RandomPubKeyIndex();
            Assert.InRange(index, 0, 1);

            var encrypted = config.EncryptMessage("hello", index);
            Assert.Equal("hello", this.host.Decrypt(encrypted, index));
            Assert.Null(config.EncryptMessage("hello", 7));

            var signature = this.host.Sign("message", index);
            Assert.True(config.CheckSignature("message", index, signature));
            Assert.False(config.CheckSignature("messages", index, signature));
        }

        /// <summary>
        /// The first call gives null while the host has no debugger status. The next call returns
        /// the status set in between, so this value is not cached.
        /// </summary>
        [Fact]
        public void StartDebuggerProcessReadsTheDebuggerStatus()
        {
            var config = this.Start();
            Assert.Null(config.StartDebuggerProcess());

            this.host.Strings[ConfigParamIDs.idStartDebuggerStatus] = "9000,9001";
            Assert.Equal("9000,9001", config.StartDebuggerProcess());
        }

        /// <summary>
        /// HideUsernameInLogs exposes a Result. Reading it must give the host's main parameter and
        /// log a GetMainParam call with the parameter name.
        /// </summary>
        [Fact]
        public void MainParametersReachTheirResults()
        {
            this.host.MainParams["policy_logs_hide_user"] = "1";
            var config = this.Start();

            Assert.Equal("1", config.HideUsernameInLogs.Result);
            Assert.Contains("GetMainParam(policy_logs_hide_user)", this.host.Calls);
        }

        /// <summary>
        /// Each number and the start page set on the dialog struct before Start must come back
        /// unchanged from the matching property.
        /// </summary>
        [Fact]
        public void TheStructsNumbersAndStartPageAreCopied()
        {
            this.host.Dialog.captiveRefreshInterval = 30;
            this.host.Dialog.settingsIntervalUpdatePoliciesSeconds = 3600;
            this.host.Dialog.blockConnectionsOnAuthFailure = 2;
            this.host.Dialog.forceUIRenderingMode = 1;
            this.host.Dialog.uploadFilteringLogsInterval = 7200;
            this.host.Dialog.startPage = ConfigDialogPage.SYSTEM_PAGE;
            var config = this.Start();

            Assert.Equal(30, config.CaptiveRefreshInterval);
            Assert.Equal(3600, config.SettingsIntervalUpdatePoliciesSeconds);
            Assert.Equal(2, config.BlockConnectionsOnAuthFailure);
            Assert.Equal(1, config.ForceUIRenderingMode);
            Assert.Equal(7200, config.UploadFilteringLogsInterval);
            Assert.Equal(ConfigDialogPage.SYSTEM_PAGE, config.StartPage);
        }
    }
}

/*
 * Tests the UI support code. One test scans the source files for literal translation keys and
 * requires English text for each. Others check the culture fallback, the mapping of error codes to
 * text keys, the change notice of NotifyTaskCompletion, and the Logger writing to Errors.log by
 * level. TranslationSource.Instance and Logger.Instance are shared singletons, so tests that
 * change them restore them in finally blocks.
 */
namespace ManagedWpfUI.Tests
{
    using System;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Runtime.CompilerServices;
    using System.Text.RegularExpressions;
    using System.Threading.Tasks;
    using ManagedWpfUI.LocalizationNamespace;
    using Xunit;

    public class SupportTests
    {
        /// <summary>
        /// CallerFilePath fills in this file's compile-time path. Going up twice from
        /// tests/ManagedWpfUI.Tests and into src reaches the source folder, so the sources must
        /// still be at that path when the tests run.
        /// </summary>
        private static string SourceFolder([CallerFilePath] string path = "")
        {
            return Path.Combine(Path.GetDirectoryName(path), "..", "..", "src");
        }

        [Fact]
        public void EveryKeyTheCodeLooksUpHasItsEnglishText()
        {
            // Group 2 takes a quoted word after an indexer, LocExtension(, GetProperty(,
            // "statusKey = ", "return ", "? " or ": ". For example, return "MsgIncorrectPassword"
            // yields MsgIncorrectPassword. Any one-word string literal in those places counts as a
            // key, while strings with spaces never match.
            var lookups = new Regex(@"(Instance\[|LocExtension\(|GetProperty\(|statusKey = |return |\? |: )""(\w+)""");
            var keys = Directory.GetFiles(SourceFolder(), "*.cs")
                .SelectMany(file => lookups.Matches(File.ReadAllText(file)).Cast<Match>())
                .Select(match => match.Groups[2].Value).Distinct().ToList();

            // Checks that the scan finds known keys. Otherwise a regex that matched nothing would
            // let Assert.All pass on an empty list.
            Assert.Contains("MsgIncorrectPassword", keys);
            Assert.Contains("LabelSendLogsStarting", keys);
            Assert.All(keys, key => Assert.False(string.IsNullOrEmpty(TranslationSource.Instance[key]), key));
            Assert.Equal("Database unchanged", TranslationSource.Instance["ErrorCodeUnchangedDB"]);
        }

        /// <summary>
        /// fr-FR has no resources here. The test expects a PropertyChanged with an empty name,
        /// which WPF bindings treat as all properties changed, and English text.
        /// </summary>
        [Fact]
        public void ACultureWithoutResourcesFallsBackToEnglishAndIsAnnounced()
        {
            string changed = null;
            TranslationSource.Instance.PropertyChanged += (s, e) => changed = e.PropertyName;
            TranslationSource.Instance.CurrentCulture = new CultureInfo("fr-FR");
            try
            {
                Assert.Equal(string.Empty, changed);
                Assert.Equal("Close", TranslationSource.Instance["ButtonClose"]);
            }
            finally
            {
                // Null resets the shared singleton so that later tests see the default culture.
                TranslationSource.Instance.CurrentCulture = null;
            }
        }

        /// <summary>
        /// Matching counts before and after Distinct mean no two codes share a key. The cast -99 is
        /// not a defined member and must map to ErrorCodeUnknown.
        /// </summary>
        [Fact]
        public void EveryErrorCodeMapsToItsOwnTextAndOthersToUnknown()
        {
            var keys = Enum.GetValues(typeof(ErrorCodes)).Cast<ErrorCodes>().Select(Utils.MapErrorCode).ToList();

            Assert.Equal(keys.Count, keys.Distinct().Count());
            Assert.DoesNotContain("ErrorCodeUnknown", keys);
            Assert.All(keys, key => Assert.NotNull(TranslationSource.Instance[key]));
            Assert.Equal("ErrorCodeDecryptDB", Utils.MapErrorCode(ErrorCodes.ERROR_UNENCRYPT_DB));
            Assert.Equal("ErrorCodeUnknown", Utils.MapErrorCode((ErrorCodes)(-99)));
        }

        /// <summary>
        /// The notice must wait for the task. Because it may arrive on another thread, a
        /// TaskCompletionSource records the first property name, and Wait(5000) bounds the wait.
        /// </summary>
        [Fact]
        public void ResultIsAnnouncedWhenTheTaskCompletes()
        {
            var source = new TaskCompletionSource<string>();
            var completion = new NotifyTaskCompletion<string>(source.Task);
            var announced = new TaskCompletionSource<string>();
            completion.PropertyChanged += (s, e) => announced.TrySetResult(e.PropertyName);

            Assert.False(announced.Task.IsCompleted);
            source.SetResult("done");
            Assert.True(announced.Task.Wait(5000));
            Assert.Equal("Result", announced.Task.Result);
            Assert.Equal("done", completion.Result);
        }

        /// <summary>
        /// At WARNING level, only the error and warning lines are expected. The GUID picks out this
        /// run's lines from anything else in Errors.log. Each line holds tab-separated fields with
        /// the level and the calling method's name, and ends with the message.
        /// </summary>
        [Fact]
        public void LoggerWritesErrorsLogUpToItsLevel()
        {
            var marker = Guid.NewGuid().ToString();
            var level = Logger.Instance.LogLevel;
            Logger.Instance.LogLevel = Logger.IC_LOG_LEVEL.IC_LOG_LEVEL_WARNING;
            try
            {
                Logger.Instance.LoggerError("error " + marker);
                Logger.Instance.LoggerWarning("warning " + marker);
                Logger.Instance.LoggerStatus("status " + marker);
                Logger.Instance.LoggerInfo("info " + marker);
            }
            finally
            {
                Logger.Instance.LogLevel = level;
            }

            var lines = File.ReadAllLines("Errors.log").Where(line => line.Contains(marker)).ToList();
            Assert.Equal(2, lines.Count);
            Assert.Contains("\tError\t", lines[0]);
            Assert.Contains("LoggerWritesErrorsLogUpToItsLevel", lines[0]);
            Assert.EndsWith("\terror " + marker, lines[0]);
            Assert.Contains("\tWarning\t", lines[1]);
        }
    }
}

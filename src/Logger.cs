/*
 * Filters messages against a shared level threshold and appends each accepted one as a line in
 * Errors.log, opened by relative path (so it resolves against the process's current directory).
 * The public methods compare the singleton's current level with their own, then pass the caller's
 * member name and line number (filled in at the call site by the caller-info attributes) to the
 * private Log. Log formats the line and retries the append on I/O errors, falling back to Trace
 * output.
 */
using System;
using System.IO;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;
using System.Diagnostics;

namespace ManagedWpfUI
{
    public sealed class Logger
    {
        /// <summary>
        /// Levels are ordered by increasing detail, and a message is written when the current level
        /// is at or above the message's level, so OFF (0) suppresses everything.
        /// </summary>
        public enum IC_LOG_LEVEL
        {
            IC_LOG_LEVEL_OFF = 0,
            IC_LOG_LEVEL_ERROR,
            IC_LOG_LEVEL_WARNING,
            IC_LOG_LEVEL_STATUS,
            IC_LOG_LEVEL_INFO,
            IC_LOG_LEVEL_VERBOSE
        }

        /// <summary>
        /// The default of Info lets Error, Warning, Status and Info messages through.
        /// </summary>
        private IC_LOG_LEVEL currentLogLevel = IC_LOG_LEVEL.IC_LOG_LEVEL_INFO;

        private static readonly int retries = 5;
        /// <summary>
        /// The placeholders are timestamp, level name, process id, process name, managed thread id,
        /// caller member, caller line and message.
        /// </summary>
        private static readonly string format = "{0}\t{1}\t{2} {3} (th: {4})\t{5} ({6})\t{7}";
        /// <summary>
        /// Captured once when the type initializes and reused for every line.
        /// </summary>
        private static readonly Process process = Process.GetCurrentProcess();

        // Singleton
        private static readonly Logger instance = new Logger();
        private Logger()
        {
        }

        // Singleton getter
        public static Logger Instance
        {
            get { return instance; }
        }

        // Current max log level (includes value)
        public IC_LOG_LEVEL LogLevel
        {
            get { return currentLogLevel; }
            set { currentLogLevel = value; }
        }

        private static void Log(string logLevel, string function, int line, string message)
        {
            var logMsg = string.Format(format, DateTime.Now.ToString("yyyy.MM.dd HH:mm:ss.fff"), logLevel, process.Id, process.ProcessName, Thread.CurrentThread.ManagedThreadId, function, line, message);
            logMsg += Environment.NewLine;

            // A local copy is counted down so that the shared retry count stays at 5 for later
            // calls.
            int retriesCopy = retries;
            while (retriesCopy > 0)
            {
                // Each attempt reopens the file for append with FileShare.Read, so another writer
                // holding it causes an IOException and a new attempt, with no delay between
                // attempts.
                try
                {
                    // Open the stream and write to it.
                    using (FileStream fs = new FileStream("Errors.log", FileMode.Append, FileAccess.Write, FileShare.Read, 1024, true))
                    {
                        var msg = Encoding.UTF8.GetBytes(logMsg);

                        // Add some information to the file.
                        fs.Write(msg, 0, msg.Length);
                        // Zero ends the loop after a successful write.
                        retriesCopy = 0;
                    }
                }
                    // write operation is safely retryable
                catch (IOException e)
                {
                    // After the fifth IOException the count reaches 0, and the message is sent
                    // only to Trace.
                    retriesCopy--;
                    Trace.WriteLine("Cannot write to Errors.log (retries:" + retriesCopy + ") ! " + e.Message);
                    if (retriesCopy <= 0)
                        Trace.WriteLine("Original message: " + logMsg);
                }
                catch (Exception e)
                {
                    // Failures other than IOException are not retried.
                    Trace.WriteLine("cannot write to Errors.log! " + e.Message + ".Original message: " + logMsg);
                    retriesCopy = 0;
                }
            }
        }

        /// <summary>
        /// Errors are logged at every level except OFF.
        /// </summary>
        public void LoggerError(string message, [CallerMemberName] string memberName = "", [CallerLineNumber] int sourceLineNumber = 0)
        {
            if (currentLogLevel >= IC_LOG_LEVEL.IC_LOG_LEVEL_ERROR)
            {
                Log("Error", memberName, sourceLineNumber, message);
            }
        }

        public void LoggerWarning(string message, [CallerMemberName] string memberName = "", [CallerLineNumber] int sourceLineNumber = 0)
        {
            if (currentLogLevel >= IC_LOG_LEVEL.IC_LOG_LEVEL_WARNING)
            {
                Log("Warning", memberName, sourceLineNumber, message);
            }
        }

        public void LoggerStatus(string message, [CallerMemberName] string memberName = "", [CallerLineNumber] int sourceLineNumber = 0)
        {
            if (currentLogLevel >= IC_LOG_LEVEL.IC_LOG_LEVEL_STATUS)
            {
                Log("Status", memberName, sourceLineNumber, message);
            }
        }

        public void LoggerInfo(string message, [CallerMemberName] string memberName = "", [CallerLineNumber] int sourceLineNumber = 0)
        {
            if (currentLogLevel >= IC_LOG_LEVEL.IC_LOG_LEVEL_INFO)
            {
                Log("Info", memberName, sourceLineNumber, message);
            }
        }       
    }
}

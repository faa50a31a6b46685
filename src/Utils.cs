/*
 * Turns host values into texts. MapErrorCode picks the resource key for an error code, and
 * SecondsToReadable picks a resource key plus arguments for the age of a Unix time. The result is
 * returned as a LocExtension binding, so its text follows later culture changes. Neither method
 * keeps state.
 */
namespace ManagedWpfUI
{
    using System;
    using System.Windows.Data;
    using ManagedWpfUI.LocalizationNamespace;

    public static class Utils
    {
        /// <summary>
        /// The resource key of the text that describes an error code; codes without their own
        /// text get ErrorCodeUnknown.
        /// </summary>
        public static string MapErrorCode(ErrorCodes errorCode)
        {
            // Each of the thirteen listed codes has its own key. ERROR_UNENCRYPT_DB is the one
            // whose key does not repeat its name, mapping to ErrorCodeDecryptDB.
            switch (errorCode)
            {
                case ErrorCodes.ERROR_DOWNLOAD_RULES:    return "ErrorCodeDownloadRules";
                case ErrorCodes.ERROR_FILE_ENCRYPT:      return "ErrorCodeFileEncrypt";
                case ErrorCodes.ERROR_GENERIC:           return "ErrorCodeGeneric";
                case ErrorCodes.ERROR_NO_CONTENT_DB:     return "ErrorCodeNoContentDB";
                case ErrorCodes.ERROR_NO_FALLBACK_DB:    return "ErrorCodeNoFallbackDB";
                case ErrorCodes.ERROR_NOTIFY_DISPATCHER: return "ErrorCodeNotifyDispatcher";
                case ErrorCodes.ERROR_READ_RULES:        return "ErrorCodeReadRules";
                case ErrorCodes.ERROR_REPLACE_DB:        return "ErrorCodeReplaceDB";
                case ErrorCodes.ERROR_REPLACE_RULE:      return "ErrorCodeReplaceRule";
                case ErrorCodes.ERROR_SERVER_ERROR:      return "ErrorCodeServerError";
                case ErrorCodes.ERROR_UNCHANGED_DB:      return "ErrorCodeUnchangedDB";
                case ErrorCodes.ERROR_UNENCRYPT_DB:      return "ErrorCodeDecryptDB";
                case ErrorCodes.ERROR_UNZIP_DB:          return "ErrorCodeUnzipDB";
                default:                                 return "ErrorCodeUnknown";
            }
        }

        /// <summary>
        /// Describes how long ago a time given in seconds since the Unix epoch was, for example
        /// "1 Hour 5 Minutes ago". An empty, zero or unreadable value reads as never.
        /// </summary>
        public static Binding SecondsToReadable(string seconds)
        {
            long value;
            // TryParse fails for null, empty, non-numeric and out-of-range text. All of those,
            // like zero, give the "never" text.
            if (!long.TryParse(seconds, out value) || value == 0)
            {
                return new LocExtension("LastUpdatedNever");
            }

            // The Unix time is turned into a UTC DateTime and subtracted from the current UTC
            // time. The branches below test the whole age from smallest to largest.
            var age = DateTime.UtcNow - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddSeconds(value);
            // Example: an age of 45 min 30 s has TotalMinutes 45.5, which the cast truncates to
            // "45".
            if (age.TotalHours < 1)
            {
                return new LocExtension("LastUpdatedMinutesFormat", ((int)age.TotalMinutes).ToString());
            }
            // Between one and two hours, only the minutes past the hour are passed, since the
            // key's text carries the hour. For example, 1 h 5 min gives "5".
            if (age.TotalHours < 2)
            {
                return new LocExtension("LastUpdatedOneHourMinutesFormat", age.Minutes.ToString());
            }
            // The hours and minutes are joined with '|' so LocExtension splits them into {0} and
            // {1}. For example, 5 h 7 min gives "5|7".
            if (age.TotalDays < 1)
            {
                return new LocExtension("LastUpdatedHoursMinutesFormat", age.Hours + "|" + age.Minutes);
            }
            // Example: 1 day 3 h 20 min gives "3"; the minutes are dropped.
            if (age.TotalDays < 2)
            {
                return new LocExtension("LastUpdatedOneDayHoursFormat", age.Hours.ToString());
            }
            // Days and Hours are the TimeSpan's components, not totals. For example, 3 days 4 h 59
            // min gives "3|4".
            return new LocExtension("LastUpdatedDaysHoursFormat", age.Days + "|" + age.Hours);
        }
    }
}

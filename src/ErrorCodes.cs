/*
 * Failure codes for rule and database updates, all negative from -1 to -13 with each used once; no
 * member is 0, so default(ErrorCodes) has no name.
 */
namespace ManagedWpfUI
{
    public enum ErrorCodes
    {
        ERROR_DOWNLOAD_RULES = -2,
        ERROR_FILE_ENCRYPT = -5,
        ERROR_GENERIC = -1,
        ERROR_NO_CONTENT_DB = -6,
        ERROR_NO_FALLBACK_DB = -10,
        ERROR_NOTIFY_DISPATCHER = -11,
        ERROR_READ_RULES = -9,
        ERROR_REPLACE_DB = -4,
        ERROR_REPLACE_RULE = -3,
        ERROR_SERVER_ERROR = -12,
        ERROR_UNCHANGED_DB = -13,
        ERROR_UNENCRYPT_DB = -8,
        ERROR_UNZIP_DB = -7
    }
}

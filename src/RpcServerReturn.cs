/*
 * Return codes of RPC calls covering commands, binary downloads and log uploads.
 */
namespace ManagedWpfUI
{
    /// <summary>
    /// The 18 members use every value from -13 to 4 once; 0 means not initialized and is also an
    /// unset field's default, and the warning -11 is negative, so a below-zero check counts it as
    /// failure.
    /// </summary>
    public enum RpcServerReturn
    {
        ERROR_RPC_COMMAND_FAILED = -6,
        ERROR_RPC_GET_BINARIES_IN_CALLBACK = -7,
        ERROR_RPC_GET_BINARIES_NO_CALLBACK = -8,
        ERROR_RPC_GET_BINARIES_NO_CONTENT = -4,
        ERROR_RPC_GET_BINARIES_SAVE_UPDATE = -3,
        ERROR_RPC_GET_BINARIES_WRITE_CONTENT = -5,
        ERROR_RPC_NO_RESPONSE = -1,
        ERROR_RPC_NOT_INITIALIZED = 0,
        ERROR_RPC_RESPONSE_ERROR = -2,
        ERROR_RPC_SEND_LOGS_AUTH_ERROR = -13,
        ERROR_RPC_SEND_LOGS_EMPTY = -10,
        ERROR_RPC_SEND_LOGS_FAILED_ALL = -9,
        ERROR_RPC_SEND_LOGS_TIMEOUT = -12,
        NO_ERROR_RPC = 1,
        RPC_GET_BINARIES_LATEST_VERSION = 2,
        RPC_GET_BINARIES_READY_TO_DOWNLOAD = 3,
        RPC_GET_BINARIES_SUCCESS = 4,
        WARNING_RPC_SEND_LOGS_SOME_FAILED = -11
    }
}

/*
 * Result codes for a profile change request: 1 means success, 0 means the check is still running,
 * and every other member is negative and names a failure.
 */
namespace ManagedWpfUI
{
    public enum CHANGE_PROFILE_RESULT
    {
        /// <summary>
        /// The members are ordered by name, not by value, and the values spread from -910031 up to
        /// 1, so a switch cannot assume a contiguous range.
        /// </summary>
        CHANGE_PROFILE_RESULT_AD_CREDENTIALS_ERROR = -910031,
        CHANGE_PROFILE_RESULT_AUTH_CHECKING = 0,
        CHANGE_PROFILE_RESULT_AUTH_ERROR = -1,
        CHANGE_PROFILE_RESULT_AUTH_OK = 1,
        CHANGE_PROFILE_RESULT_EMPTY_USER = -6,
        CHANGE_PROFILE_RESULT_INVALID_AD_CREDENTIALS = -91003,
        CHANGE_PROFILE_RESULT_INVALID_CLIENT_KEY = -9999,
        CHANGE_PROFILE_RESULT_INVALID_PASS_FOR_PROFILE = -91002,
        CHANGE_PROFILE_RESULT_NO_CLIENT_KEY = -91005,
        CHANGE_PROFILE_RESULT_NO_MACHINE_FOR_CLIENT = -91001,
        CHANGE_PROFILE_RESULT_NOT_YOUR_MACHINE = -91004,
        CHANGE_PROFILE_RESULT_PIPE_INVALID_COMAND = -3,
        CHANGE_PROFILE_RESULT_PIPE_INVALID_RECEIVE = -4,
        CHANGE_PROFILE_RESULT_PIPE_RECEIVE_FAIL = -2,
        CHANGE_PROFILE_RESULT_SAVE_FAIL = -5
    }
}

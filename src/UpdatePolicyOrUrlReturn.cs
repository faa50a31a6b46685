/*
 * Results of a policy or URL update request; 1 and 2 are successes, negatives are failures, and 0
 * has no member.
 */
namespace ManagedWpfUI
{
    public enum UpdatePolicyOrUrlReturn
    {
        ERR_CREATE_THREAD = -6,
        ERR_DISABLED = -1,
        ERR_NO_PROFILE = -7,
        ERR_OP_IN_PROGRESS = -2,
        ERR_SPY_PROXY_ENABLED = -8,
        NO_ERR = 1,
        NO_REMOTE_RULES = 2
    }
}

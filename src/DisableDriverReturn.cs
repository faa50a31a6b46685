/*
 * Names only two driver-disable return values, -1 and 0; any other returned integer has no member.
 */
namespace ManagedWpfUI
{
    public enum DisableDriverReturn
    {
        ERR_BAD_CODE = -1,
        ERR_FEATURE_DISABLED = 0
    }
}

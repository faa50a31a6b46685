/*
 * Names the eight configuration dialog pages, numbered 0 to 7 with no gaps or repeats.
 */
namespace ManagedWpfUI
{
    public enum ConfigDialogPage
    {
        ABOUT_PAGE = 7,
        CAPTIVE_PAGE = 5,
        DEFAULT_PAGE = 0,
        POLICY_PAGE = 3,
        PROFILE_PAGE = 2,
        SETTINGS_PAGE = 6,
        SYSTEM_PAGE = 4,
        TRAFFIC_PAGE = 1
    }
}

/*
 * Holds the cookie name, cookie value and query keys shared by the rewrite module, the switcher
 * control and the helpers.
 */
namespace Dorvatix.Mobile.TemplateProvider.Helpers
{
    public static class ConstantHelper
    {
        public const string PreferedContentCookieName = "pc";
        public const string PreferedContentDesktop = "pcd";

        public const string ForceDesktopVersion = "fdv";
        public const string ForceMobileVersion = "fmv";
    }
}

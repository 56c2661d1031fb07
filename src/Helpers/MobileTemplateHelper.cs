/*
 * Builds switcher links by adding the ConstantHelper.ForceDesktopVersion key, which the rewrite
 * module reads: true for the desktop link, false for the mobile one.
 */
using EPiServer;

namespace Dorvatix.Mobile.TemplateProvider.Helpers
{
    public static class MobileTemplateHelper
    {
        public static string GetDesktopVersionUrl(string url)
        {
            var urlBuilder = new UrlBuilder(url);

            urlBuilder.QueryCollection.Add(ConstantHelper.ForceDesktopVersion, "true");
            
            return urlBuilder.ToString();
        }

        public static string GetMobileVersionUrl(string url)
        {
            var urlBuilder = new UrlBuilder(url);

            urlBuilder.QueryCollection.Add(ConstantHelper.ForceDesktopVersion, "false");

            return urlBuilder.ToString();
        }
    }
}

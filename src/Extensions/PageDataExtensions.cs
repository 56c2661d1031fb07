/*
 * Builds a page's public URL: its LinkURL with the page's language branch as the query language,
 * converted by the site's rewrite provider, and optionally made absolute.
 */
using System;
using System.Text;
using EPiServer;
using EPiServer.Core;
using EPiServer.Web;
using System.Web;
using System.Web.UI;

namespace Dorvatix.Mobile.TemplateProvider.Extensions
{
    internal static class PageDataExtensions
    {
        internal static string GetExternalUrl(this PageData pageData)
        {
            return GetExternalUrl(pageData, false);
        }

        public static string GetExternalUrl(this PageData pageData, bool absolute)
        {
            var url = new UrlBuilder(pageData.LinkURL)
                      {
                          QueryLanguage = pageData.LanguageBranch
                      };

            EPiServer.Global.UrlRewriteProvider.ConvertToExternal(url, pageData.PageLink, Encoding.UTF8);

            // Only a relative result is combined with UriSupport.SiteUrl; an already absolute URL
            // is returned unchanged.
            if (absolute && !url.Uri.IsAbsoluteUri)
                return UriSupport.Combine(UriSupport.SiteUrl.ToString(), url.ToString());

            return url.ToString();
        }
    }
}

/*
 * Lets mobile visitors receive a mobile template by handling the rewrite provider's
 * ConvertedToInternal event. For each converted URL it checks, in order, that the request is from
 * a mobile device, that rewriting is enabled, whether a global redirect applies, that the URL is
 * mappable, that folder names are set and that the path names the desktop folder or default
 * document. It then applies the visitor's choice from the ForceDesktopVersion query value and the
 * preferred-content cookie. Last, it replaces e.Url.Path with the mobile template when one exists
 * on disk. Initialize and Uninitialize attach and detach the handler.
 */
using System;
using System.Text.RegularExpressions;
using System.Web;
using EPiServer.Framework;
using EPiServer.Framework.Initialization;
using EPiServer.Web;
using Dorvatix.Mobile.Core.Extensions;
using Dorvatix.Mobile.TemplateProvider.Extensions;
using Dorvatix.Mobile.TemplateProvider.Helpers;
using Dorvatix.Mobile.TemplateProvider.Util;
using log4net;
namespace Dorvatix.Mobile.TemplateProvider.Modules
{

    /// <summary>
    /// The dependency makes EPiServer's own initialization run first, so the rewrite provider is
    /// available when Initialize subscribes.
    /// </summary>
    [ModuleDependency(typeof(EPiServer.Web.InitializationModule))]
    [InitializableModule]
    internal class MobileTemplateProviderInitializableModule : IInitializableModule
    {
        private static readonly ILog _log = LogManager.GetLogger("MobileTemplateProviderInitializableModule");

        public void Initialize(InitializationEngine context)
        {
            _log.Debug("Attaching MobileTemplateProvider.");
            EPiServer.Global.UrlRewriteProvider.ConvertedToInternal += UrlRewriteProvider_ConvertedToInternal;
        }

        private void UrlRewriteProvider_ConvertedToInternal(object sender, UrlRewriteEventArgs e)
        {
            // This check comes first, so desktop requests never reach the settings or the cookie
            // logic.
            if (!HttpContext.Current.Request.IsMobileDevice())
                return;

            if (!ModuleSettings.Instance.EnableMobileRewrite)
            {
                _log.Debug("MobileTemplateProvider not attached. Have a look in Config - Plug-in manager - Dorvatix.Mobil.TemplateProvider.");
                return;
            }

            // A non-empty RedirectMobileRequests answers with a 301 to that URL, asks ASP.NET
            // to complete the request and stops here.
            if (!string.IsNullOrEmpty(ModuleSettings.Instance.RedirectMobileRequests))
            {
                HttpContext.Current.Response.StatusCode = 301;
                HttpContext.Current.Response.StatusDescription = "301 Moved Permanently";
                HttpContext.Current.Response.RedirectLocation = ModuleSettings.Instance.RedirectMobileRequests;
                HttpContext.Current.ApplicationInstance.CompleteRequest();
                return;
            }

            if (!e.IsMappableUrl)
            {
                _log.Debug("Requested path is not rewritable. Returning..");
                return;
            }

            _log.Debug("MobileTemplateProvider attached.");

            if (string.IsNullOrEmpty(FileHelper.DesktopTemplatesFolderDefaultName) || string.IsNullOrEmpty(FileHelper.MobileTemplatesFolderDefaultName))
            {
                _log.DebugFormat("Please set values for DesktopTemplatesFolderName and MobileTemplatesFolderName in Config - Plug-in manager - Dorvatix.Mobil.TemplateProvider");
                return;
            }

            var path = e.Url.Path;

            // The site root is never rewritten, whether the path is empty or "/".
            if (string.IsNullOrEmpty(path) || "/".Equals(path))
                return;

            // Both names act as regex patterns matched anywhere in the path. With defaults,
            // "/Templates/Page.aspx" qualifies and "/Util/Login.aspx" does not.
            if (Regex.IsMatch(path, FileHelper.DesktopTemplatesFolderDefaultName, RegexOptions.IgnoreCase) ||
                Regex.IsMatch(path, FileHelper.DesktopDefaultTemplateName, RegexOptions.IgnoreCase))
            {
                _log.Debug("Current path is " + path);

                var showMobileVersion = true;

                var request = HttpContext.Current.Request;
                var response = HttpContext.Current.Response;

                var fdvQs = e.Url.QueryCollection.Get(ConstantHelper.ForceDesktopVersion);
                // Text other than true or false is treated as if the query value were absent.
                bool forceDesktop;
                var fdvIsBool = bool.TryParse(fdvQs, out forceDesktop);

                // Empty or non-numeric text leaves 0, which gives Expires = DateTime.MinValue and
                // so a session cookie; "30" gives a cookie that expires 30 days from now.
                int expireSettingAsInt = 0;
                int.TryParse(ModuleSettings.Instance.PreferredContentCookieExpirationDays, out expireSettingAsInt);

                var preferredSiteCookie = new HttpCookie(ConstantHelper.PreferedContentCookieName)
                                          {
                                              Expires = expireSettingAsInt == 0 ? DateTime.MinValue : DateTime.Now.AddDays(expireSettingAsInt),
                                              Value = ConstantHelper.PreferedContentDesktop
                                          };

                // ForceDesktopVersion=true stores the desktop-preference cookie and keeps the
                // desktop template.
                if (fdvIsBool && forceDesktop)
                {
                    response.Cookies.Add(preferredSiteCookie);
                    _log.Debug("No rewrite necessary for " + path + ". (Client is mobile, but is requesting desktop version)");
                    return;
                }
                // ForceDesktopVersion=false sets an expiry in the past, which makes the browser
                // delete the cookie. It also clears showMobileVersion, because the request still
                // carries the old cookie and the check below would otherwise keep the desktop
                // template.
                if (fdvIsBool && !forceDesktop)
                {
                    showMobileVersion = false;
                    preferredSiteCookie.Expires = DateTime.Now.AddDays(-1);

                    response.SetCookie(preferredSiteCookie);
                }

                var requestPreferredSiteCookie = request.Cookies.Get(ConstantHelper.PreferedContentCookieName);
                // With no query value, a cookie whose value equals PreferedContentDesktop keeps
                // the desktop template.
                if (showMobileVersion && requestPreferredSiteCookie != null && requestPreferredSiteCookie.Value != null && requestPreferredSiteCookie.Value == ConstantHelper.PreferedContentDesktop)
                {
                    _log.Debug("No rewrite necessary for " + path + ". (Client has cookie with prefered content = desktop)");
                    return;
                }

                string mobileTemplatePath;
                // When no mobile file exists the path stays as it is, so pages without a mobile
                // variant render their desktop template.
                if (FileHelper.HasMobileTemplate(path, out mobileTemplatePath))
                {
                    _log.Debug("Rewriting path to " + mobileTemplatePath + ". (Client is mobile and a mobile template exists)");

                    e.Url.Path = mobileTemplatePath;
                }

            }
        }

        public void Uninitialize(InitializationEngine context)
        {
            // Detaches the handler that Initialize attached.
            _log.Debug("Deattaching MobileTemplateProvider.");
            EPiServer.Global.UrlRewriteProvider.ConvertedToInternal -= UrlRewriteProvider_ConvertedToInternal;
        }

        public void Preload(string[] parameters)
        {
        }
    }
}

/*
 * Renders a link that lets a mobile visitor switch between the mobile and desktop variants of the
 * current page. The link is hidden for non-mobile requests, when the target variant's file is not
 * found and when mobile rewrite is disabled. Otherwise FileHelper finds the target template and
 * MobileTemplateHelper adds the ForceDesktopVersion flag, which the rewrite module honours on the
 * next request.
 */
using System.ComponentModel;
using System.Web;
using System.Web.UI;
using EPiServer;
using EPiServer.Web;
using Dorvatix.Mobile.Core.Extensions;
using Dorvatix.Mobile.TemplateProvider.Extensions;
using Dorvatix.Mobile.TemplateProvider.Helpers;
using Dorvatix.Mobile.TemplateProvider.Util;

namespace Dorvatix.Mobile.TemplateProvider.WebControls
{
    [ToolboxData("<{0}:TemplateSwitcher runat=server></{0}:TemplateSwitcher>")]
    public class TemplateSwitcher : Control
    {
        /// <summary>
        /// Current path and query with any ForceDesktopVersion value removed, so the link carries
        /// only the flag MobileTemplateHelper adds; FileExists ignores the remaining query when
        /// checking the file.
        /// </summary>
        private string Path
        {
            get
            {
                var url = new UrlBuilder(HttpContext.Current.Request.Url.PathAndQuery);

                url.QueryCollection.Remove(ConstantHelper.ForceDesktopVersion);

                return url.ToString();
            }
        }

        [Description("What type would you like to generate a link to")]
        [Category("Appearance")]
        [Localizable(true)]
        [DefaultValue("")]
        [Bindable(true)]
        public virtual TemplateTypes TemplateType { get; set; }

        [Bindable(true)]
        [Localizable(true)]
        [Category("Appearance")]
        [DefaultValue("")]
        [Description("Link text")]
        public virtual string Text { get; set; }

        [Localizable(true)]
        [DefaultValue("")]
        [Description("CssClass")]
        [Bindable(true)]
        [Category("Appearance")]
        public virtual string CssClass { get; set; }

        protected override void CreateChildControls()
        {
            if (!HttpContext.Current.Request.IsMobileDevice())
            {
                Visible = false;
                return;
            }

            var link = GetLink(TemplateType);

            if (string.IsNullOrEmpty(link))
            {
                Visible = false;
                return;
            }

            if (!ModuleSettings.Instance.EnableMobileRewrite)
            {
                Visible = false;
                return;
            }

            var generatedLink = new System.Web.UI.HtmlControls.HtmlGenericControl("a");
            generatedLink.Attributes.Add("href", link);

            if (!string.IsNullOrEmpty(this.CssClass))
                generatedLink.Attributes.Add("class", this.CssClass);

            generatedLink.InnerText = this.Text;

            Controls.Add(generatedLink);
        }


        /// <summary>
        /// An empty string means no link. For Mobile, a Path of "/Templates/Page.aspx?id=5" yields
        /// "/MobileTemplates/Page.aspx?id=5&amp;fdv=false" when that file exists.
        /// </summary>
        private string GetLink(TemplateTypes templateType)
        {
            string templatePath;

            switch (templateType)
            {
                case TemplateTypes.Mobile:
                    if (!FileHelper.HasMobileTemplate(Path, out templatePath))
                        return string.Empty;

                    return MobileTemplateHelper.GetMobileVersionUrl(templatePath);
                case TemplateTypes.Desktop:
                    if(!FileHelper.HasDesktopTemplate(Path, out templatePath))
                        return string.Empty;

                    return MobileTemplateHelper.GetDesktopVersionUrl(templatePath);
                default:
                    return string.Empty;
            }
        }
    }

    /// <summary>
    /// Chooses which variant GetLink targets; any other value produces no link.
    /// </summary>
    public enum TemplateTypes
    {
        Desktop,
        Mobile
    }
}

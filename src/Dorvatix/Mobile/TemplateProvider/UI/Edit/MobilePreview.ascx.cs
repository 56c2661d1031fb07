/*
 * Adds an edit-panel plug-in that appears only for pages that have a mobile template, and gives a
 * preview URL for that template. EPiServer calls List to decide whether to offer the plug-in. List
 * and MobileUrl both take the current EditPanel's page and pass its LinkURL to
 * FileHelper.HasMobileTemplate, so the plug-in is listed only when MobileUrl's lookup can find a
 * template file.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using EPiServer;
using EPiServer.Core;
using EPiServer.PlugIn;
using EPiServer.UI.Edit;
using Dorvatix.Mobile.TemplateProvider.Helpers;

namespace Dorvatix.Mobile.TemplateProvider.Dorvatix.Mobile.TemplateProvider.UI.Edit
{
    [GuiPlugIn(DisplayName = "MobilePreview",
    Description = "Show the page is if you where a mobile browser",
    Area = PlugInArea.EditPanel,
    Url = "~/Dorvatix.Mobile.TemplateProvider/UI/Edit/MobilePreview.ascx",
    LanguagePath = "/dorvatixmobiletemplateprovider/ui/edit/mobilepreview",
    RequiredAccess = EPiServer.Security.AccessLevel.Edit,
    SortIndex = 1000)]
    public class MobilePreview : UserControlBase, ICustomPlugInLoader
    {
        protected void Page_Load(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Returns an empty array, which hides the plug-in, when the handler is not an EditPanel or
        /// no mobile template exists for the page; otherwise it returns one descriptor for this
        /// control.
        /// </summary>
        public PlugInDescriptor[] List()
        {
            // The as-cast gives null when another handler serves the request, and both members
            // stop there.
            var editPanel = HttpContext.Current.Handler as EditPanel;
            if (editPanel == null)
                return new PlugInDescriptor[0];

            var mobileTemplatePath = string.Empty;
            if (!FileHelper.HasMobileTemplate(editPanel.CurrentPage.LinkURL, out mobileTemplatePath))
                return new PlugInDescriptor[0];

            return new[]
                       {
                            PlugInDescriptor.Load(typeof(MobilePreview)),
                   };
        }

        /// <summary>
        /// Returns an empty string when a folder name is empty or the handler is not an EditPanel;
        /// otherwise returns the template path with ismobiledevice=true added to its query.
        /// </summary>
        protected string MobileUrl
        {
            get
            {
                var mobileTemplatePath = string.Empty;
                if (string.IsNullOrEmpty(FileHelper.DesktopTemplatesFolderDefaultName) || string.IsNullOrEmpty(FileHelper.MobileTemplatesFolderDefaultName))
                    return mobileTemplatePath;

                var editPanel = HttpContext.Current.Handler as EditPanel;
                if (editPanel == null)
                    return mobileTemplatePath;


                FileHelper.HasMobileTemplate(editPanel.CurrentPage.LinkURL, out mobileTemplatePath);
                var builder = new UrlBuilder(mobileTemplatePath);
                builder.QueryCollection.Add("ismobiledevice", "true");
                return builder.ToString();
            }
        }
    }
}

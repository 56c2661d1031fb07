/*
 * A plain stand-in for EPiServer CMS: access levels and the edit panel, which shows the
 * PlugInArea.EditPanel plug-ins for the page named by the request value "url".
 */
using System;
using System.Reflection;
using EPiServer.Core;
using EPiServer.PlugIn;

namespace EPiServer.Security
{
    public enum AccessLevel
    {
        Edit
    }
}

namespace EPiServer.UI.Edit
{
    public class EditPanel : System.Web.UI.Page
    {
        public PageData CurrentPage
        {
            get { return new PageData { LinkURL = Request.QueryString["url"] }; }
        }

        protected override void OnLoad(EventArgs e)
        {
            foreach (var type in PlugInLocator.TypesWith<GuiPlugInAttribute>())
            {
                if (type.GetCustomAttribute<GuiPlugInAttribute>().Area != PlugInArea.EditPanel)
                    continue;

                var loader = typeof(ICustomPlugInLoader).IsAssignableFrom(type) ? (ICustomPlugInLoader)Activator.CreateInstance(type) : null;
                var descriptors = loader != null ? loader.List() : new[] { PlugInDescriptor.Load(type) };
                foreach (var descriptor in descriptors)
                    Form.Controls.Add(LoadControl(descriptor.PlugInType.GetCustomAttribute<GuiPlugInAttribute>().Url));
            }

            base.OnLoad(e);
        }
    }
}

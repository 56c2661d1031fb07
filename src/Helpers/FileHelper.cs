/*
 * Maps a template path between its desktop and mobile variants and checks that the result exists
 * on disk. Each of the four name getters falls back to a built-in name when ModuleSettings leaves
 * that setting empty. HasMobileTemplate and HasDesktopTemplate mirror each other. Each first tries
 * swapping the default document name and then the templates folder name, and returns the first
 * candidate that FileExists finds under the application's physical path.
 */
using System;
using System.IO;
using System.Text.RegularExpressions;
using System.Web.Hosting;
using Dorvatix.Mobile.TemplateProvider.Util;

namespace Dorvatix.Mobile.TemplateProvider.Helpers
{
    public static class FileHelper
    {
        /// <summary>
        /// Settings are read through ModuleSettings.Instance on every access, so a rebuilt instance
        /// takes effect on the next call.
        /// </summary>
        internal static string MobileDefaultTemplateName
        {
            get
            {
                if (!string.IsNullOrEmpty(ModuleSettings.Instance.MobileDefaultTemplateName))
                    return ModuleSettings.Instance.MobileDefaultTemplateName;

                return "MobileDefault.aspx";
            }
        }

        internal static string DesktopDefaultTemplateName
        {
            get
            {
                if (!string.IsNullOrEmpty(ModuleSettings.Instance.DesktopDefaultTemplateName))
                    return ModuleSettings.Instance.DesktopDefaultTemplateName;

                return "Default.aspx";
            }
        }

        internal static string DesktopTemplatesFolderDefaultName
        {
            get
            {
                if (!string.IsNullOrEmpty(ModuleSettings.Instance.DesktopTemplatesFolderName))
                    return ModuleSettings.Instance.DesktopTemplatesFolderName;

                return "Templates";
            }
        }

        internal static string MobileTemplatesFolderDefaultName
        {
            get
            {
                if (!string.IsNullOrEmpty(ModuleSettings.Instance.MobileTemplatesFolderName))
                    return ModuleSettings.Instance.MobileTemplatesFolderName;

                return "MobileTemplates";
            }
        }

        /// <summary>
        /// The URL minus any query string is appended to ApplicationPhysicalPath as is;
        /// "/Templates/Page.aspx?id=3" checks ApplicationPhysicalPath + "/Templates/Page.aspx".
        /// </summary>
        internal static bool FileExists(string url)
        {
            if (url.Contains("?"))
                url = url.Remove(url.IndexOf("?", StringComparison.Ordinal));

            var filePath = HostingEnvironment.ApplicationPhysicalPath + url;

            return File.Exists(filePath);
        }

        /// <summary>
        /// With default names, "/Templates/Default.aspx" first tries
        /// "/Templates/MobileDefault.aspx"; if that file is missing, it tries
        /// "/MobileTemplates/Default.aspx". The names are used as regex patterns, matched
        /// case-insensitively anywhere in the path. With no match, the out value is an empty
        /// string.
        /// </summary>
        public static bool HasMobileTemplate(string path, out string mobileTemplatePath)
        {
            //Handle default templates
            if (Regex.IsMatch(path, DesktopDefaultTemplateName, RegexOptions.IgnoreCase))
            {
                var defaultPath = Regex.Replace(path, DesktopDefaultTemplateName, MobileDefaultTemplateName, RegexOptions.IgnoreCase);
                if (FileExists(defaultPath))
                {
                    mobileTemplatePath = defaultPath;
                    return true;
                } 
            }

            //Handle manual added templates
            if (!string.IsNullOrEmpty(DesktopTemplatesFolderDefaultName) && !string.IsNullOrEmpty(MobileTemplatesFolderDefaultName))
            {
                // Every case-insensitive occurrence in the path, including the query part, is
                // replaced.
                var templatePath = Regex.Replace(path, DesktopTemplatesFolderDefaultName, MobileTemplatesFolderDefaultName, RegexOptions.IgnoreCase);
                if (FileExists(templatePath))
                {
                    mobileTemplatePath = templatePath;
                    return true;
                }
            }

            mobileTemplatePath = string.Empty;
            return false;
        }

        /// <summary>
        /// Reverses HasMobileTemplate, e.g. "/MobileTemplates/MobileDefault.aspx" first tries
        /// "/MobileTemplates/Default.aspx". Unlike the mobile lookup, a miss leaves the out value
        /// equal to the input path rather than empty.
        /// </summary>
        public static bool HasDesktopTemplate(string path, out string desktopTemplatePath)
        {
            //Handle default templates
            if (Regex.IsMatch(path, MobileDefaultTemplateName, RegexOptions.IgnoreCase))
            {
                var defaultPath = Regex.Replace(path, MobileDefaultTemplateName, DesktopDefaultTemplateName, RegexOptions.IgnoreCase);
                if (FileExists(defaultPath))
                {
                    desktopTemplatePath = defaultPath;
                    return true;
                }
            }

            //Handle manual added templates
            if (!string.IsNullOrEmpty(DesktopTemplatesFolderDefaultName) && !string.IsNullOrEmpty(MobileTemplatesFolderDefaultName))
            {
                var templatePath = Regex.Replace(path, MobileTemplatesFolderDefaultName, DesktopTemplatesFolderDefaultName, RegexOptions.IgnoreCase);
                if (FileExists(templatePath))
                {
                    desktopTemplatePath = templatePath;
                    return true;
                }
            }

            desktopTemplatePath = path;
            return false;
        }
    }
}

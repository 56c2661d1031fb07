/*
 * A plain stand-in for EPiServer CMS: plug-in attributes and descriptors, plug-in settings kept in
 * ~/App_Data/PlugInSettings.txt (one "Type.Property=value" line each) and a plain plug-in manager
 * page that edits the [PlugInProperty] settings through their admin controls.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Web.Compilation;
using System.Web.Hosting;
using System.Web.UI;
using System.Web.UI.WebControls;
using EPiServer.Security;

namespace EPiServer.PlugIn
{
    public enum PlugInArea
    {
        None,
        EditPanel
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class GuiPlugInAttribute : Attribute
    {
        public string DisplayName { get; set; }

        public string Description { get; set; }

        public PlugInArea Area { get; set; }

        public string Url { get; set; }

        public string LanguagePath { get; set; }

        public AccessLevel RequiredAccess { get; set; }

        public int SortIndex { get; set; }
    }

    [AttributeUsage(AttributeTargets.Property)]
    public class PlugInPropertyAttribute : Attribute
    {
        public string Description { get; set; }

        public Type AdminControl { get; set; }

        public string AdminControlValue { get; set; }
    }

    public interface ICustomPlugInLoader
    {
        PlugInDescriptor[] List();
    }

    public class PlugInDescriptor
    {
        public Type PlugInType { get; private set; }

        public static PlugInDescriptor Load(Type plugInType)
        {
            return new PlugInDescriptor { PlugInType = plugInType };
        }
    }

    internal static class PlugInLocator
    {
        internal static IEnumerable<Type> TypesWith<T>() where T : Attribute
        {
            return BuildManager.GetReferencedAssemblies().Cast<Assembly>()
                .SelectMany(assembly => assembly.GetTypes())
                .Where(type => type.IsDefined(typeof(T), false));
        }

        internal static IEnumerable<PropertyInfo> SettingProperties(Type type)
        {
            return type.GetProperties().Where(property => property.IsDefined(typeof(PlugInPropertyAttribute), false));
        }
    }

    public static class PlugInSettings
    {
        private static readonly object FileLock = new object();

        public static event EventHandler SettingsChanged;

        private static string FilePath
        {
            get { return HostingEnvironment.MapPath("~/App_Data/PlugInSettings.txt"); }
        }

        /// <summary>
        /// Values are read from the text file at FilePath, where EPiServer keeps plug-in settings
        /// in the site's database.
        /// </summary>
        public static void AutoPopulate(object plugIn)
        {
            var values = Load();
            foreach (var property in PlugInLocator.SettingProperties(plugIn.GetType()))
            {
                string value;
                if (values.TryGetValue(Key(property), out value))
                    property.SetValue(plugIn, Convert.ChangeType(value, property.PropertyType));
            }
        }

        internal static string Key(PropertyInfo property)
        {
            return property.DeclaringType.FullName + "." + property.Name;
        }

        internal static Dictionary<string, string> Load()
        {
            lock (FileLock)
            {
                return File.Exists(FilePath)
                    ? File.ReadAllLines(FilePath).Where(line => line.Contains("="))
                        .ToDictionary(line => line.Substring(0, line.IndexOf('=')), line => line.Substring(line.IndexOf('=') + 1))
                    : new Dictionary<string, string>();
            }
        }

        internal static void Save(IDictionary<string, string> changes)
        {
            lock (FileLock)
            {
                var values = Load();
                foreach (var change in changes)
                    values[change.Key] = change.Value;
                File.WriteAllLines(FilePath, values.Select(value => value.Key + "=" + value.Value));
            }

            var changed = SettingsChanged;
            if (changed != null)
                changed(null, EventArgs.Empty);
        }
    }

    public class PlugInManagerPage : Page
    {
        private readonly Dictionary<PropertyInfo, Control> _controls = new Dictionary<PropertyInfo, Control>();

        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);

            foreach (var type in PlugInLocator.TypesWith<GuiPlugInAttribute>().Where(type => PlugInLocator.SettingProperties(type).Any()))
            {
                Form.Controls.Add(new LiteralControl("<h2>" + type.GetCustomAttribute<GuiPlugInAttribute>().DisplayName + "</h2>"));
                foreach (var property in PlugInLocator.SettingProperties(type))
                {
                    var setting = property.GetCustomAttribute<PlugInPropertyAttribute>();
                    var control = (Control)Activator.CreateInstance(setting.AdminControl);
                    control.ID = property.Name;
                    _controls[property] = control;
                    Form.Controls.Add(new LiteralControl("<p><label for=\"" + property.Name + "\">" + setting.Description + "</label> "));
                    Form.Controls.Add(control);
                    Form.Controls.Add(new LiteralControl("</p>"));
                }
            }

            var save = new Button { ID = "Save", Text = "Save" };
            save.Click += Save_Click;
            Form.Controls.Add(save);
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            if (IsPostBack)
                return;

            var values = PlugInSettings.Load();
            foreach (var entry in _controls)
            {
                string value;
                if (values.TryGetValue(PlugInSettings.Key(entry.Key), out value))
                {
                    var valueProperty = ValueProperty(entry.Key, entry.Value);
                    valueProperty.SetValue(entry.Value, Convert.ChangeType(value, valueProperty.PropertyType));
                }
            }
        }

        private void Save_Click(object sender, EventArgs e)
        {
            PlugInSettings.Save(_controls.ToDictionary(entry => PlugInSettings.Key(entry.Key),
                entry => Convert.ToString(ValueProperty(entry.Key, entry.Value).GetValue(entry.Value))));
            Form.Controls.Add(new LiteralControl("<p>Saved.</p>"));
        }

        private static PropertyInfo ValueProperty(PropertyInfo property, Control control)
        {
            return control.GetType().GetProperty(property.GetCustomAttribute<PlugInPropertyAttribute>().AdminControlValue);
        }
    }
}

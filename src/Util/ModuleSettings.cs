/*
 * Holds the add-on's admin-editable settings, loaded from EPiServer plug-in settings into one
 * shared, lazily created instance. When settings are saved, PlugInSettings.SettingsChanged raises
 * a broadcast event through EPiServer Events. Each server that receives the event clears its
 * cached instance, so the next Instance access builds and repopulates a fresh object.
 */
using System;
using System.Web.UI.WebControls;
using EPiServer.PlugIn;
using EPiServer.Web;
using Dorvatix.Mobile.TemplateProvider.Helpers;
using EPiServer.Events.Clients;
using EPiServer.Events;

namespace Dorvatix.Mobile.TemplateProvider.Util
{
    [GuiPlugIn(Area = PlugInArea.None, DisplayName = "Application Settings")]
    public class ModuleSettings
    {
        private static ModuleSettings _instance;
        private static readonly object InstanceLock = new object();
        /// <summary>
        /// The same Guid selects the event and is passed as the raiser id when the event is raised.
        /// </summary>
        internal static Guid BroadcastSettingsChangedEventId = new Guid("30C94377-A22E-473B-8C1C-C21B840FC034");

        [PlugInProperty(Description = "Enable mobile rewrite", AdminControl = typeof(CheckBox), AdminControlValue = "Checked")]
        public bool EnableMobileRewrite { get; set; }

        [PlugInProperty(Description = "Redirect all mobile request to given URL", AdminControl = typeof(TextBox), AdminControlValue = "Text")]
        public string RedirectMobileRequests { get; set; }

        [PlugInProperty(Description = "Desktop templates folder (Default is Templates)", AdminControl = typeof(TextBox), AdminControlValue = "Text")]
        public string DesktopTemplatesFolderName { get; set; }

        [PlugInProperty(Description = "Mobile templates folder (Default is MobileTemplates)", AdminControl = typeof(TextBox), AdminControlValue = "Text")]
        public string MobileTemplatesFolderName { get; set; }

        [PlugInProperty(Description = "Mobile default document (Default is MobileDefault.aspx)", AdminControl = typeof(TextBox), AdminControlValue = "Text")]
        public string MobileDefaultTemplateName { get; set; }

        [PlugInProperty(Description = "Desktop default document (Default is Default.aspx)", AdminControl = typeof(TextBox), AdminControlValue = "Text")]
        public string DesktopDefaultTemplateName { get; set; }

        /// <summary>
        /// Kept as text; the rewrite module parses it and treats empty or non-numeric input as 0.
        /// </summary>
        [PlugInProperty(Description = "Preferred content cookie expiration (days, emtpy/ 0 = session cookie)", AdminControl = typeof(TextBox), AdminControlValue = "Text")]
        public string PreferredContentCookieExpirationDays { get; set; }

        /// <summary>
        /// Both subscriptions happen here, so listening for changes starts with the first Instance
        /// access.
        /// </summary>
        public ModuleSettings()
        {
            //Attach to awake other servers/farm nodes
            PlugInSettings.SettingsChanged += PlugInSettings_SettingsChanged;

            //Attach to catch eventbroadcast to reset the instance
            var broadcastEvent = Event.Get(BroadcastSettingsChangedEventId);
            broadcastEvent.Raised += BroadcastSettingsChangedEvent_Raised;
        }

        /// <summary>
        /// Runs where the settings were saved and forwards the change to the other servers through
        /// the event system.
        /// </summary>
        private static void PlugInSettings_SettingsChanged(object sender, EventArgs e)
        {
            var broadcastEvent = Event.Get(BroadcastSettingsChangedEventId);
            broadcastEvent.Raise(BroadcastSettingsChangedEventId, null);
        }

        private void BroadcastSettingsChangedEvent_Raised(object sender, EventNotificationEventArgs e)
        {
            // This instance detaches its handlers and clears the static field; the next Instance
            // call builds and populates a new object.
            PlugInSettings.SettingsChanged -= PlugInSettings_SettingsChanged;
            Event.Get(BroadcastSettingsChangedEventId).Raised -= BroadcastSettingsChangedEvent_Raised;
            lock (InstanceLock)
                _instance = null;
        }

        public static ModuleSettings Instance
        {
            get
            {
                // The lock lets one thread build the instance, and it is published only once
                // populated.
                lock (InstanceLock)
                {
                    if (_instance == null)
                    {
                        var instance = new ModuleSettings();
                        // AutoPopulate fills the properties from stored plug-in settings after the
                        // constructor has attached the events.
                        PlugInSettings.AutoPopulate(instance);
                        _instance = instance;
                    }

                    return _instance;
                }
            }
        }
    }
}

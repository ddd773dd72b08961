/*
 * Gives typed access to three user-scoped string settings, each with an empty-string default,
 * through the single shared instance returned by Default. Each property reads and writes the
 * settings base class indexer under a key string that equals the property name, so a property and
 * its key must stay in step.
 */
namespace WindowsFormsApplication1.Properties
{

    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "9.0.0.0")]
    internal sealed partial class Settings : global::System.Configuration.ApplicationSettingsBase
    {

        /// <summary>
        /// Synchronized wraps the instance so that the settings base class serializes access to it
        /// from multiple threads.
        /// </summary>
        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));

        public static Settings Default
        {
            get
            {
                return defaultInstance;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string MainMenuLocation
        {
            get
            {
                // The indexer returns an object, which is cast back to string here.
                return ((string)(this["MainMenuLocation"]));
            }
            set
            {
                // This assignment changes only the value held in memory. User-scoped values are
                // persisted only when Save is called on the settings object.
                this["MainMenuLocation"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string SharedLocation
        {
            get
            {
                return ((string)(this["SharedLocation"]));
            }
            set
            {
                this["SharedLocation"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string SPSharedLocation
        {
            get
            {
                return ((string)(this["SPSharedLocation"]));
            }
            set
            {
                this["SPSharedLocation"] = value;
            }
        }
    }
}

using System.Configuration;

namespace NoteBuilder.Properties
{
    /// <summary>
    /// User settings of the admin program, kept in the user's config file.
    /// </summary>
    internal sealed class Settings : ApplicationSettingsBase
    {
        private static readonly Settings defaultInstance = (Settings)Synchronized(new Settings());

        public static Settings Default
        {
            get { return defaultInstance; }
        }

        /// <summary>
        /// Path of the template loaded at start; "" starts a new template.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string StoredTemplatePath
        {
            get { return (string)this["StoredTemplatePath"]; }
            set { this["StoredTemplatePath"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("Light")]
        public string SelectedTheme
        {
            get { return (string)this["SelectedTheme"]; }
            set { this["SelectedTheme"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("True")]
        public bool SaveBackups
        {
            get { return (bool)this["SaveBackups"]; }
            set { this["SaveBackups"] = value; }
        }
    }
}

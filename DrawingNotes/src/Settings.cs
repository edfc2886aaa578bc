/*
 * Keeps the add-in's per-user settings through ApplicationSettingsBase, which looks each value up
 * by property name and falls back to the declared default; callers share the one Default instance.
 */
using System.Configuration;

namespace DrawingNotes
{
    /// <summary>
    /// The add-in's per-user settings: the editor theme and the last template path.
    /// </summary>
    public sealed class Settings : ApplicationSettingsBase
    {
        /// <summary>
        /// Synchronized wraps the instance so every read and write goes through a lock.
        /// </summary>
        private static Settings defaultInstance = (Settings)Synchronized(new Settings());

        public static Settings Default
        {
            get { return defaultInstance; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("Light")]
        public string SelectedTheme
        {
            get { return (string)this["SelectedTheme"]; }
            set { this["SelectedTheme"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string StoredTemplatePath
        {
            get { return (string)this["StoredTemplatePath"]; }
            set { this["StoredTemplatePath"] = value; }
        }
    }
}

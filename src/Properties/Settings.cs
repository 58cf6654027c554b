/*
 * Stores per-user settings through ApplicationSettingsBase. Each property reads and writes its
 * value through the indexer under a string key, so the key must stay equal to the property's name.
 * Default hands out one shared instance.
 */
namespace BelneLia.PIMS.AO.XLPTCViewer.Properties
{
    using System.Configuration;
    using System.Windows;

    /// <summary>
    /// The user's settings: the main window's place and the export layout.
    /// </summary>
    internal sealed partial class Settings : ApplicationSettingsBase
    {
        /// <summary>
        /// Synchronized wraps the instance so that its settings can be read and written from more
        /// than one thread; every caller of Default shares this one object.
        /// </summary>
        private static Settings defaultInstance = (Settings)Synchronized(new Settings());

        public static Settings Default
        {
            get { return defaultInstance; }
        }

        /// <summary>
        /// The window's state, place and size carry no DefaultSettingValue, unlike the export
        /// settings, and are cast to nullable types, which allows them to hold no value.
        /// </summary>
        [UserScopedSetting]
        public WindowState? SavedWindowState
        {
            get { return (WindowState?)this["SavedWindowState"]; }
            set { this["SavedWindowState"] = value; }
        }

        [UserScopedSetting]
        public Point? SavedWindowPosition
        {
            get { return (Point?)this["SavedWindowPosition"]; }
            set { this["SavedWindowPosition"] = value; }
        }

        [UserScopedSetting]
        public Size? SavedWindowSize
        {
            get { return (Size?)this["SavedWindowSize"]; }
            set { this["SavedWindowSize"] = value; }
        }

        /// <summary>
        /// The export settings parse their DefaultSettingValue strings into the property's type, so
        /// HtmlColumns starts at 10 and HtmlRows at 30 until changed.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("10")]
        public int HtmlColumns
        {
            get { return (int)this["HtmlColumns"]; }
            set { this["HtmlColumns"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("30")]
        public int HtmlRows
        {
            get { return (int)this["HtmlRows"]; }
            set { this["HtmlRows"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool HtmlSort
        {
            get { return (bool)this["HtmlSort"]; }
            set { this["HtmlSort"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("8")]
        public int HtmlFontSize
        {
            get { return (int)this["HtmlFontSize"]; }
            set { this["HtmlFontSize"] = value; }
        }
    }
}

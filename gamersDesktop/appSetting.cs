/*
 * Wraps five on/off view settings that are kept in the application's user settings. Each getter
 * reads the current value, and each setter stores the new value and saves at once, so the value
 * lasts past a restart.
 */
namespace gamersDesktop
{
    /// <summary>
    /// The view toggles of the Settings dialog, kept in the user settings so they survive a
    /// restart.
    /// </summary>
    public static class appSetting
    {
        public static bool ShowPinned
        {
            get { return Properties.Settings.Default.ShowPinned; }
            // Save writes all user settings, not only this one, so a later
            // Properties.Settings.Default.Reload reads back the new value; the settings tests rely
            // on this.
            set { Properties.Settings.Default.ShowPinned = value; Properties.Settings.Default.Save(); }
        }

        public static bool ShowResources
        {
            get { return Properties.Settings.Default.ShowResources; }
            set { Properties.Settings.Default.ShowResources = value; Properties.Settings.Default.Save(); }
        }

        public static bool ShowDrives
        {
            get { return Properties.Settings.Default.ShowDrives; }
            set { Properties.Settings.Default.ShowDrives = value; Properties.Settings.Default.Save(); }
        }

        public static bool ShowMusic
        {
            get { return Properties.Settings.Default.ShowMusic; }
            set { Properties.Settings.Default.ShowMusic = value; Properties.Settings.Default.Save(); }
        }

        public static bool ShowDateTime
        {
            get { return Properties.Settings.Default.ShowDateTime; }
            set { Properties.Settings.Default.ShowDateTime = value; Properties.Settings.Default.Save(); }
        }
    }
}

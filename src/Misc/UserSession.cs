namespace DatabaseNoteTaker.Misc
{
    /// <summary>
    /// What one run of the program keeps: the user's settings, the open project (null while none
    /// is open) and the tree filter.
    /// </summary>
    class UserSession
    {
        public UserSettings Settings;
        public DatabaseProject Project;
        public FilterSettings FilterSettings = new FilterSettings();

        /// <summary>
        /// Puts the file first in the recent list, without a second copy and with at most
        /// MaxRecentProjects entries, and saves the settings.
        /// </summary>
        public void RememberProject(string filename)
        {
            Settings.RecentProjects.Remove(filename);
            Settings.RecentProjects.Insert(0, filename);
            if (Settings.RecentProjects.Count > Settings.MaxRecentProjects)
                Settings.RecentProjects.RemoveRange(Settings.MaxRecentProjects, Settings.RecentProjects.Count - Settings.MaxRecentProjects);
            Settings.Save();
        }
    }
}

/*
 * Checks that RememberProject reorders and trims the recent list and writes it to the settings
 * file. XDG_CONFIG_HOME is pointed at a fresh temp folder so the settings file lands there.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml;
using DatabaseNoteTaker.Misc;
using Xunit;

namespace DatabaseNoteTaker.Tests
{
    public class UserSessionTests
    {
        [Fact]
        public void RememberProjectMovesTheFileToTheFrontKeepsTheLimitAndSaves()
        {
            string configHome = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            string oldConfigHome = Environment.GetEnvironmentVariable("XDG_CONFIG_HOME");
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", configHome);
            try
            {
                // With a limit of three the list goes a; b a; c b a; a c b, because a moves to the
                // front without a second copy; then d a c b, trimmed to d a c.
                var session = new UserSession { Settings = new UserSettings(loadSavedSettings: false) { MaxRecentProjects = 3 } };
                foreach (string file in new[] { "a.dbnt", "b.dbnt", "c.dbnt", "a.dbnt", "d.dbnt" })
                    session.RememberProject(file);

                var expected = new[] { "d.dbnt", "a.dbnt", "c.dbnt" };
                Assert.Equal(expected, session.Settings.RecentProjects);
                // Confirms the settings path follows the variable before the file is read back.
                Assert.StartsWith(configHome, Utils.AppSettingsFilename);
                var saved = new XmlDocument();
                saved.Load(Utils.AppSettingsFilename);
                Assert.Equal(expected, saved.SelectNodes("/Settings/RecentProjects/Project").Cast<XmlNode>().Select(x => x.InnerText));
            }
            finally
            {
                // The old value is restored and the temp folder deleted even if an assertion
                // fails.
                Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", oldConfigHome);
                if (Directory.Exists(configHome)) Directory.Delete(configHome, true);
            }
        }
    }
}

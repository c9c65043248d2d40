/*
 * Holds per-user preferences (user name, reload-last flag and recent-project list) and stores them
 * as an XML file at Utils.AppSettingsFilename. The constructor sets defaults from the OS user name
 * and an empty list, then optionally overlays saved values through Load, and Save writes the same
 * shape back. Only UserName, ReloadLast and RecentProjects are persisted; MaxRecentProjects and
 * openFileInWebBrowserAfterPublish keep their initial values.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Xml;
using System.IO;
using System.Windows;

namespace DatabaseNoteTaker.Misc
{
    public class UserSettings
    {
        public String UserName { get; set; }
        public List<String> RecentProjects { get; set; }
        public int MaxRecentProjects = 12;
        public bool ReloadLast = false;
        public bool openFileInWebBrowserAfterPublish = true;
        
        public UserSettings(bool loadSavedSettings)
        {
            UserName = Environment.UserName;
            RecentProjects = new List<string>();
            // Load runs after the defaults are set, so any attribute missing from the file leaves
            // its default in place.
            if (loadSavedSettings) Load();
        }

        public void Load()
        {
            try
            {


                // A missing file is not an error; the defaults simply stay.
                if (!File.Exists(Utils.AppSettingsFilename)) return;

                Stream xmlFile = File.Open(Utils.AppSettingsFilename, FileMode.Open);
                XmlDocument xml = new XmlDocument();
                // With no resolver, the parser fetches no external DTDs or entities that the file
                // references.
                xml.XmlResolver = null;
                try
                {
                    xml.Load(xmlFile);
                }
                finally
                {
                    xmlFile.Close();
                }
                if (xml.DocumentElement == null) return;
                // A wrong root, like a parse error or a bad ReloadLast value, is caught below and
                // only reported in a message box. Values assigned before the failure stay.
                if (xml.DocumentElement.Name != "Settings") throw new Exception("Saved settings root node must be 'Settings'");

                if (xml.DocumentElement.HasAttribute("Username")) 
                    UserName = xml.DocumentElement.Attributes["Username"].Value;
                if (xml.DocumentElement.HasAttribute("ReloadLast")) 
                    ReloadLast = bool.Parse(xml.DocumentElement.Attributes["ReloadLast"].Value);

                // Clearing here means a file without a RecentProjects element yields an empty list
                // rather than keeping earlier entries.
                RecentProjects.Clear();
                XmlNode recentProjects = xml.DocumentElement.SelectSingleNode("RecentProjects");
                if (recentProjects != null )
                    foreach (XmlNode projectNode in recentProjects.SelectNodes("Project"))
                    {
                        RecentProjects.Add(projectNode.InnerText);
                    }
            }
            catch (Exception ex) 
            {
                MessageBox.Show("Error loading settings: " + ex.Message);
            }
        }

        public void Save()
        {
            Utils.EnsureAppDataFolderExists();

            // FileMode.Create truncates an existing file, so the whole document is rewritten on
            // every save.
            Stream xmlFile = File.Open(Utils.AppSettingsFilename, FileMode.Create, FileAccess.Write);
            XmlWriter writer = XmlWriter.Create(xmlFile, new XmlWriterSettings()
            {
                NewLineOnAttributes = false,
                Indent = true,
                Encoding = System.Text.Encoding.UTF8,
                NewLineChars = Environment.NewLine,
                IndentChars = "\t"
            });

            writer.WriteStartDocument(true);

            writer.WriteStartElement("Settings");

            writer.WriteAttributeString("Username", UserName);
            writer.WriteAttributeString("ReloadLast", ReloadLast.ToString());

            writer.WriteStartElement("RecentProjects");
            foreach (String project in RecentProjects)
            {
                writer.WriteStartElement("Project");
                writer.WriteString(project);
                writer.WriteEndElement();
            }
            writer.WriteEndElement();

            writer.WriteEndElement();
            writer.WriteEndDocument();
            // The writer is closed before the stream so its buffered output is flushed into the
            // file first.
            writer.Close();
            xmlFile.Close();
        }

       

    }
}

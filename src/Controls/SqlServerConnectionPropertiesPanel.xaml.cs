/*
 * Backs a WPF panel that edits SQL Server connection settings as a sorted dictionary of string
 * keys and values. GetProperties reads the controls into a new dictionary, and SetProperties
 * writes one back, with missing keys becoming empty text. The two radio-button handlers enable the
 * credential group only while SQL Server authentication is selected. Opening the database
 * drop-down reuses GetProperties to connect and fill the list with the server's user databases.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using DatabaseNoteTaker.Connect;
using DatabaseNoteTaker.Connect.SqlServer;
using System.Data.SqlClient;

namespace DatabaseNoteTaker.Controls
{
    public partial class SqlServerConnectionPropertiesPanel : UserControl
    {
        public SqlServerConnectionPropertiesPanel()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Both radio handlers share one rule. The null guard skips events raised while the XAML is
        /// still loading, before theAuthSqlServer is assigned.
        /// </summary>
        private void theAuthWindows_Checked(object sender, RoutedEventArgs e)
        {
            if (theAuthSqlServer == null) return;
            theAuthGroup.IsEnabled = theAuthSqlServer.IsChecked == true;
        }

        private void theAuthSqlServer_Checked(object sender, RoutedEventArgs e)
        {
            if (theAuthSqlServer == null) return;
            theAuthGroup.IsEnabled = theAuthSqlServer.IsChecked == true;
        }


        /// <summary>
        /// Builds a fresh dictionary each call. Username and password are always included, even
        /// under Windows authentication. If neither radio button is checked, the AuthType key is
        /// left out.
        /// </summary>
        internal SortedDictionary<string, string> GetProperties()
        {
            SortedDictionary<string, string> dictionary = new SortedDictionary<string, string>();
            dictionary.Add(ConnectorPropertiesKeys.ServerKey, theServer.Text);
            dictionary.Add(ConnectorPropertiesKeys.UserKey, theUsername.Text);
            dictionary.Add(ConnectorPropertiesKeys.PasswordKey, thePassword.Password);
            dictionary.Add(ConnectorPropertiesKeys.DatabaseKey, theDatabase.Text);
            if (theAuthSqlServer.IsChecked == true)
            {
                dictionary.Add(SqlServerConnector.AuthType, "sqlserver");
            }
            if (theAuthWindows.IsChecked == true)
            {
                dictionary.Add(SqlServerConnector.AuthType, "windows");
            }
            // The flag is stored as the lowercase text "true" or "false", which SetProperties
            // compares without regard to case.
            dictionary.Add(ConnectorPropertiesKeys.StorePassword, theStorePassword.IsChecked == true ? "true" : "false");
            
            return dictionary;
        }

        /// <summary>
        /// A missing key clears its control to an empty string rather than keeping the previous
        /// value.
        /// </summary>
        internal void SetProperties(SortedDictionary<string, string> properties)
        {
            theServer.Text = properties.ContainsKey(ConnectorPropertiesKeys.ServerKey) ? properties[ConnectorPropertiesKeys.ServerKey] : "";
            theUsername.Text = properties.ContainsKey(ConnectorPropertiesKeys.UserKey) ? properties[ConnectorPropertiesKeys.UserKey] : "";
            thePassword.Password = properties.ContainsKey(ConnectorPropertiesKeys.PasswordKey) ? properties[ConnectorPropertiesKeys.PasswordKey] : "";
            theDatabase.Text = properties.ContainsKey(ConnectorPropertiesKeys.DatabaseKey) ? properties[ConnectorPropertiesKeys.DatabaseKey] : "";

            if (properties.ContainsKey(SqlServerConnector.AuthType) && string.Compare(properties[SqlServerConnector.AuthType], "sqlserver", true) == 0)
            {
                theAuthSqlServer.IsChecked = true;
            }
            // With no AuthType key Windows is chosen. A value of "SqlServer" in any casing matches
            // the earlier test instead. Any other value changes neither button.
            if (properties.ContainsKey(SqlServerConnector.AuthType) == false || string.Compare(properties[SqlServerConnector.AuthType], "windows", true) == 0)
            {
                theAuthWindows.IsChecked = true;
            }
            theStorePassword.IsChecked = properties.ContainsKey(ConnectorPropertiesKeys.StorePassword) && string.Compare(properties[ConnectorPropertiesKeys.StorePassword], "true", true) == 0;
        }

        /// <summary>
        /// The typed text is saved, the list is cleared and the combo is disabled while the query
        /// runs. The text is restored afterwards whether or not loading succeeded.
        /// </summary>
        private void theDatabase_DropDownOpened(object sender, EventArgs e)
        {
            string theCurrentDatabase = theDatabase.Text;
            theDatabase.Items.Clear();
            theDatabase.Text = "Loading...";
            Cursor = Cursors.Wait;
            theDatabase.IsEnabled = false;

            try
            {
                SortedDictionary<string, string> properties = GetProperties();
                // The database is blanked so the connection is not tied to the selected database,
                // which may not exist.
                properties[ConnectorPropertiesKeys.DatabaseKey] = "";
                using (SqlConnection connection = SqlServerConnector.CreateConnectionFromProperties(properties))
                {
                    connection.Open();
                    SqlCommand command = connection.CreateCommand();
                    // IDs 1 to 4 are the built-in system databases, so only user databases are
                    // listed, sorted by name.
                    command.CommandText = @"
SELECT name 
FROM sys.databases d
WHERE d.database_id > 4
ORDER BY name
";
                    using (SqlDataReader reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            theDatabase.Items.Add(reader[0].ToString());
                        }
                        reader.Close();
                    }
                    connection.Close();
                }
            }
            catch (Exception ex)
            {
                // On failure the list stays empty and the error text is shown to the user.
                MessageBox.Show("Unable to load database list\n\n" + ex.Message, "Problem", MessageBoxButton.OK, MessageBoxImage.Error);
            }
            finally
            {
                Cursor = Cursors.Arrow;
            }
            theDatabase.Text = theCurrentDatabase;
            theDatabase.IsEnabled = true;

        }

    }
}

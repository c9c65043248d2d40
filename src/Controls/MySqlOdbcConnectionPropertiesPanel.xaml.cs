/*
 * Edits MySQL ODBC connection settings and converts them to and from a sorted string dictionary
 * keyed by shared connector keys. GetProperties reads each field into the dictionary, and
 * SetProperties writes the values back, using empty or unchecked for missing keys. When the
 * database drop-down opens, the current field values are used to connect with the database entry
 * blanked, and the names the server returns fill the list.
 */
using System;
using System.Collections.Generic;
using System.Data.Odbc;
using System.Data.SqlClient;
using System.Windows;
using System.Windows.Controls;
using DatabaseNoteTaker.Connect;
using DatabaseNoteTaker.Connect.MySqlOdbc;

namespace DatabaseNoteTaker.Controls
{
    /// <summary>
    /// Interaction logic for MySqlOdbcConnectionPropertiesPanel.xaml
    /// </summary>
    public partial class MySqlOdbcConnectionPropertiesPanel : UserControl
    {
        public MySqlOdbcConnectionPropertiesPanel()
        {
            InitializeComponent();

            // Three preset driver strings are offered, but GetProperties reads the combo box's
            // Text rather than its selected item.
            driverOptions.Items.Add("Driver={MySQL ODBC 5.1 Driver}");
            driverOptions.Items.Add("Provider=MSDASQL;Driver={MySQL ODBC 5.1 Driver}");
            driverOptions.Items.Add("Driver={MySQL ODBC 5.2w Driver}");
        }

        internal SortedDictionary<string, string> GetProperties()
        {
            SortedDictionary<string, string> result = new SortedDictionary<string, string>();
            result.Add(MySqlOdbcConnector.DriverOptionsKey, driverOptions.Text);
            result.Add(ConnectorPropertiesKeys.ServerKey, theServer.Text);
            result.Add(ConnectorPropertiesKeys.UserKey, theUsername.Text);
            result.Add(ConnectorPropertiesKeys.PasswordKey, thePassword.Password);
            result.Add(ConnectorPropertiesKeys.DatabaseKey, theDatabase.Text);
            result.Add(ConnectorPropertiesKeys.PortKey, thePort.Text);
            // The flag is stored as the literal strings "true" or "false", and an indeterminate
            // (null) check state becomes "false".
            result.Add(ConnectorPropertiesKeys.StorePassword, theStorePassword.IsChecked == true ? "true" : "false");
            return result;
        }

        internal void SetProperties(SortedDictionary<string, string> properties)
        {
            driverOptions.Text = properties.ContainsKey(MySqlOdbcConnector.DriverOptionsKey) ? properties[MySqlOdbcConnector.DriverOptionsKey] : "";
            theServer.Text = properties.ContainsKey(ConnectorPropertiesKeys.ServerKey) ? properties[ConnectorPropertiesKeys.ServerKey] : "";
            theUsername.Text = properties.ContainsKey(ConnectorPropertiesKeys.UserKey) ? properties[ConnectorPropertiesKeys.UserKey] : "";
            thePassword.Password = properties.ContainsKey(ConnectorPropertiesKeys.PasswordKey) ? properties[ConnectorPropertiesKeys.PasswordKey] : "";
            theDatabase.Text = properties.ContainsKey(ConnectorPropertiesKeys.DatabaseKey) ? properties[ConnectorPropertiesKeys.DatabaseKey] : "";
            thePort.Text = properties.ContainsKey(ConnectorPropertiesKeys.PortKey) ? properties[ConnectorPropertiesKeys.PortKey] : "";
            // The flag is read back case-insensitively, so "True" also checks the box. A missing
            // key or any other value leaves it unchecked.
            theStorePassword.IsChecked = properties.ContainsKey(ConnectorPropertiesKeys.StorePassword) && string.Compare(properties[ConnectorPropertiesKeys.StorePassword], "true", true) == 0;
        }

        private void theDatabase_DropDownOpened(object sender, EventArgs e)
        {
            // The typed value is saved because clearing the items and showing "Loading..."
            // overwrite Text. It is restored below whether or not the load succeeded.
            String curValue = theDatabase.Text;
            theDatabase.Items.Clear();
            theDatabase.Text = "Loading...";
            this.Cursor = System.Windows.Input.Cursors.Wait;
            theDatabase.IsEnabled = false;
            try
            {
                SortedDictionary<string, string> connectionProperties = GetProperties();
                // The database entry is blanked before connecting, so the value being chosen is
                // not passed to the connection.
                connectionProperties[ConnectorPropertiesKeys.DatabaseKey] = "";
                using (OdbcConnection connection = MySqlOdbcConnector.CreateConnectionFromProperties(connectionProperties))
                {
                    connection.Open();
                    OdbcCommand cmd = connection.CreateCommand();
                    cmd.CommandText = @"
SHOW databases
";
                    using (OdbcDataReader dr = cmd.ExecuteReader())
                    {
                        while (dr.Read())
                        {
                            // The first column of each row is taken as a name. Items were cleared
                            // above, so reopening the list rebuilds it instead of appending
                            // duplicates.
                            theDatabase.Items.Add(dr[0].ToString());
                        }
                        dr.Close();
                    }
                    connection.Close();
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("Unable to load database list\n\n" + ex.Message, "Problem", MessageBoxButton.OK, MessageBoxImage.Error);
            }
            finally
            {
                // Only the cursor is reset here. The text restore and re-enable below still run
                // because the catch handles every Exception.
                this.Cursor = System.Windows.Input.Cursors.Arrow;
            }
            theDatabase.Text = curValue;
            theDatabase.IsEnabled = true;
        }

    }
}

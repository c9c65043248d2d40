using System.Collections.Generic;
using DatabaseNoteTaker.Controls;
using System.Windows.Controls;

namespace DatabaseNoteTaker.Connect.SqlServer {
    /// <summary>
    /// Thin wrapper that hands SQL Server connection settings to and from its panel; the panel is
    /// made once and reused.
    /// </summary>
    class SqlServerDatabasePropertiesEditor : DatabasePropertiesEditor {

        SqlServerConnectionPropertiesPanel thePanel;

        public SqlServerDatabasePropertiesEditor() {
            thePanel = new SqlServerConnectionPropertiesPanel();
        }

        public UserControl GetControl() {
            return thePanel;
        }

        public void SetProperties(SortedDictionary<string, string> properties) {
            thePanel.SetProperties(properties);
        }

        public SortedDictionary<string, string> GetProperties() {
            return thePanel.GetProperties();
        }

    }
}

/*
 * Wraps a single MySqlOdbcConnectionPropertiesPanel, created with the editor, as the
 * DatabasePropertiesEditor: GetControl hands out that same panel, and property reads and writes
 * pass straight through to it without change.
 */
using System.Collections.Generic;
using DatabaseNoteTaker.Controls;
using System.Windows.Controls;

namespace DatabaseNoteTaker.Connect.MySqlOdbc {
    class MySqlOdbcDatabasePropertiesEditor : DatabasePropertiesEditor {

        MySqlOdbcConnectionPropertiesPanel thePanel;

        public MySqlOdbcDatabasePropertiesEditor() {
            thePanel = new MySqlOdbcConnectionPropertiesPanel();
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

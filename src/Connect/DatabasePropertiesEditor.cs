/*
 * UI contract that exposes a WPF control and moves connection settings in and out as sorted maps.
 */
using System.Collections.Generic;
using System.Windows.Controls;

namespace DatabaseNoteTaker.Connect {
    public interface DatabasePropertiesEditor {
        UserControl GetControl();

        void SetProperties(SortedDictionary<string, string> properties);
        SortedDictionary<string, string> GetProperties();
    }
}

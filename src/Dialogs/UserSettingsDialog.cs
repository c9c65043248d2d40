/*
 * Edits a UserSettings instance supplied by the caller: its values go into the controls on open,
 * and OK writes them back into that same instance and saves it. Cancel closes without changing it.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using DatabaseNoteTaker.Misc;

namespace DatabaseNoteTaker.Dialogs
{
    /// <summary>
    /// Interaction logic for UserSettingsDialog.xaml
    /// </summary>
    public partial class UserSettingsDialog : Window
    {
        private UserSettings theSettings;

        public UserSettingsDialog(UserSettings settings)
        {
            InitializeComponent();
            theSettings = settings;
            username.Text = settings.UserName;
            reloadLastProject.IsChecked = theSettings.ReloadLast;
        }

        private void okButton_Click(object sender, RoutedEventArgs e)
        {
            theSettings.UserName = username.Text;
            // An unset (null) checkbox state counts as false.
            theSettings.ReloadLast = reloadLastProject.IsChecked.GetValueOrDefault() && reloadLastProject.IsChecked.HasValue;
            theSettings.Save();
            this.Close();
        }

        private void cancelButton_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}

/*
 * Modal prompt whose OK button sets DialogResult to true, which closes a window opened with
 * ShowDialog.
 */
using System.Windows;
using System.Windows.Controls;

namespace DatabaseNoteTaker.Dialogs {
    /// <summary>
    /// Interaction logic for PasswordDialog.xaml
    /// </summary>
    public partial class PasswordDialog : Window {
        public PasswordDialog() {
            InitializeComponent();
        }

        private void okButton_Click(object sender, RoutedEventArgs e) {
            this.DialogResult = true;
        }

    }
}

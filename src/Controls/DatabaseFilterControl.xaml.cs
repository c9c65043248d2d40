/*
 * Overlay panel for editing the session's four filter flags. Show loads the current values into
 * the checkboxes and reveals the panel, Apply writes them back and refreshes the main window, and
 * Cancel hides it without saving.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using DatabaseNoteTaker.Misc;

namespace DatabaseNoteTaker.Controls
{
    /// <summary>
    /// Interaction logic for DatabaseFilterControl.xaml
    /// </summary>
    public partial class DatabaseFilterControl : UserControl
    {
        public DatabaseFilterControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Call this every time before showing the panel. Cancel leaves unsaved checkbox edits in
        /// place, and only this re-read discards them.
        /// </summary>
        public void Show()
        {
            this.showRemoved.IsChecked = MainWindow.Session.FilterSettings.ShowRemoved;
            this.showExcluded.IsChecked = MainWindow.Session.FilterSettings.ShowExcluded;
            this.showNotRemoved.IsChecked = MainWindow.Session.FilterSettings.ShowNonRemoved;
            this.missingComments.IsChecked = MainWindow.Session.FilterSettings.MissingCommentsOnly;


            this.Visibility = Visibility.Visible;
        }

        private void applyButton_Click(object sender, RoutedEventArgs e)
        {
            this.Visibility = Visibility.Collapsed;
            e.Handled = true;
            // An indeterminate (null) checkbox reads as false, so a box left in its third state
            // turns that filter off.
            MainWindow.Session.FilterSettings.ShowRemoved = this.showRemoved.IsChecked.GetValueOrDefault() == true;
            MainWindow.Session.FilterSettings.ShowExcluded = this.showExcluded.IsChecked.GetValueOrDefault() == true;
            MainWindow.Session.FilterSettings.ShowNonRemoved = this.showNotRemoved.IsChecked.GetValueOrDefault() == true;
            MainWindow.Session.FilterSettings.MissingCommentsOnly = this.missingComments.IsChecked.GetValueOrDefault() == true;
            // The refresh runs after all four flags are stored, so the main window redraws with
            // the complete new filter.
            MainWindow.theMainWindow.UpdateMainWindow();
        }

        private void cancelButton_Click(object sender, RoutedEventArgs e)
        {
            this.Visibility = Visibility.Collapsed;
            e.Handled = true;
        }
    }
}

/*
 * Search box that sends its trimmed text to SearchTextChangeHandler only on Return, on Escape or
 * on the cancel button, not on each keystroke. Escape and cancel clear the text first, and
 * RefreshIt then restyles the box.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace DatabaseNoteTaker.Controls {
    public delegate void SearchBoxChanged(string searchText);
    
    public partial class SearchBox : UserControl {
        /// <summary>
        /// Public delegate field; when it is null, a search only restyles the box.
        /// </summary>
        public SearchBoxChanged SearchTextChangeHandler;

        public SearchBox() {
            InitializeComponent();

            RefreshIt();
        }

        private void theText_KeyDown(object sender, KeyEventArgs e) {
            if (e.Key == Key.Return) {
                DoSearch();
            } 
            if (e.Key == Key.Escape) {
                theText.Text = string.Empty;
                DoSearch();
                // After Escape, focus moves to the nearest focusable ancestor in the Parent chain
                // within the box's focus scope; if none is found, null is passed.
                FrameworkElement container = (FrameworkElement)theText.Parent;
                while (container != null && container.Focusable == false) {
                    container = (FrameworkElement)container.Parent;
                }
                var focusScope = FocusManager.GetFocusScope(theText);
                FocusManager.SetFocusedElement(focusScope, container);
            }
        }

        private void DoSearch() {
            if (SearchTextChangeHandler != null) {
                SearchTextChangeHandler(theText.Text.Trim());
            }
            RefreshIt();
        }

        private void RefreshIt() {
            // Whitespace-only text counts as empty, matching the trimmed value sent to the
            // handler.
            if (theText.Text.Trim().Length > 0) {
                theBorder.Background = new LinearGradientBrush(Color.FromRgb(255, 255, 255), Color.FromRgb(255, 250, 235), 90);
                theBorder.BorderBrush = new SolidColorBrush(Color.FromRgb(255, 195, 107));
                cancelButton.Visibility = Visibility.Visible;
            } else {
                theBorder.Background = Brushes.White;
                theBorder.BorderBrush = new SolidColorBrush(Color.FromRgb(198, 222, 230));
                // Hidden, unlike Collapsed, keeps the button's space, so the box does not resize.
                cancelButton.Visibility = Visibility.Hidden;
            }
        }

        private void cancelButton_Click(object sender, RoutedEventArgs e) {
            theText.Text = string.Empty;
            DoSearch();
        }
    }
}

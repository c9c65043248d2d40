/*
 * Wraps a text box that flags blank content: focus turns the background white, and losing focus or
 * setting Text runs checkStatus to restyle it.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace DatabaseNoteTaker.Controls
{
    /// <summary>
    /// Interaction logic for TextEditor.xaml
    /// </summary>
    public partial class TextEditor : UserControl
    {
        /// <summary>
        /// The background is captured after InitializeComponent, so values set in XAML are
        /// included, and it is restored when editing ends.
        /// </summary>
        Brush defaultBrush;
        public TextEditor()
        {
            InitializeComponent();
            defaultBrush = this.Background;
        }

        public string Text
        {
            get
            {
                return theText.Text;
            }

            set
            {
                theText.Text = value;
                checkStatus();
            }
        }

        private void theText_GotFocus(object sender, RoutedEventArgs e)
        {
            this.Background = Brushes.White;
        }

        private void theText_LostFocus(object sender, RoutedEventArgs e)
        {
            this.Background = defaultBrush;
            checkStatus();
        }

        /// <summary>
        /// Whitespace-only text counts as empty and gets a red border, a tinted background and a
        /// visible icon. Otherwise it gets a grey border and a hidden icon.
        /// </summary>
        private void checkStatus()
        {
            if (theText.Text.Trim().Length > 0)
            {
                this.BorderBrush = new SolidColorBrush(Color.FromRgb(0xdf, 0xdf, 0xdf));
                // A reference check against the shared white brush set on focus, so the background
                // stays white while editing.
                if (this.Background != Brushes.White)
                {
                    this.Background = defaultBrush;
                }
                editIcon.Visibility = System.Windows.Visibility.Hidden;
            }
            else
            {
                this.BorderBrush = new SolidColorBrush(Color.FromRgb(0xfa, 0x0a, 0x00));
                if (this.Background != Brushes.White)
                {
                    this.Background = new SolidColorBrush(Color.FromRgb(0xff, 0xf5, 0xf0));
                }
                editIcon.Visibility = System.Windows.Visibility.Visible;
            }
        }
    }
}

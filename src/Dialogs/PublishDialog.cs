/*
 * Collects the target file for publishing and an optional custom XSL stylesheet. Clicking the
 * publish button checks the inputs and sets DialogResult to true only when they pass. The two
 * browse buttons fill the text boxes from file pickers. The stylesheet picker test-loads the
 * chosen file to warn early, but keeps the path even if loading fails, so publishing checks it
 * again.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Win32;
using System.Xml.Xsl;

namespace DatabaseNoteTaker.Dialogs
{
    /// <summary>
    /// Interaction logic for PublishDialog.xaml
    /// </summary>
    public partial class PublishDialog : Window
    {
        public PublishDialog()
        {
            InitializeComponent();
        }

        private void publishButton_Click(object sender, RoutedEventArgs e)
        {
            if (publishPath.Text.Length == 0)
            {
                MessageBox.Show("No file specified to publish to");
                return;
            }
            
            // GetValueOrDefault treats an unset (null) checkbox as unchecked, so the custom
            // stylesheet path is then required and checked.
            if (!defaultXslCb.IsChecked.GetValueOrDefault())
            {
                if (xslFilePath.Text.Length == 0)
                {
                    MessageBox.Show("No XSL file specified to publish to");
                    return;
                }
                if (!System.IO.File.Exists(xslFilePath.Text))
                {
                    MessageBox.Show("XSL file does not exist");
                    return;
                }
                // The compiled transform is built only to prove the stylesheet loads and is
                // discarded afterwards, so a broken stylesheet keeps the dialog open.
                XslCompiledTransform xslt = new XslCompiledTransform();
                try
                {
                    xslt.Load(xslFilePath.Text);
                }
                catch (Exception xe)
                {
                    MessageBox.Show("XSL file is not valid (" + xe.Message + ")");
                    return;
                }
                
            }
            // Setting DialogResult closes the window and makes the caller's ShowDialog return
            // true.
            DialogResult = true;
        }

        private void choosePublishFileButton_Click(object sender, RoutedEventArgs e)
        {
            SaveFileDialog ofd = new SaveFileDialog();
            ofd.Filter = "Web page (*.html)|*.html|All(*.*)|*";
            // Pre-fills the picker with the current path, so reopening it starts from the previous
            // choice.
            ofd.FileName = publishPath.Text;
            if ((bool)ofd.ShowDialog()) publishPath.Text = ofd.FileName;
        }

        private void chooseXSLfileButton_Click(object sender, RoutedEventArgs e)
        {
            OpenFileDialog ofd = new OpenFileDialog();
            ofd.Filter = "Extensible Stylesheet Language (*.xsl)|*.xsl|All(*.*)|*";
            ofd.FileName = xslFilePath.Text;
            if ((bool)ofd.ShowDialog())
            {
                xslFilePath.Text = ofd.FileName;
                XslCompiledTransform xslt = new XslCompiledTransform();
                try
                {
                    xslt.Load(xslFilePath.Text);
                }
                catch (Exception xe)
                {
                    MessageBox.Show("XSL file does not appear valid (" + xe.Message + ")");
                }
            }
        }
    }
}

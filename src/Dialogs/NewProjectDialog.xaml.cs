/*
 * Collects a model name and a connector choice for a new project. The constructor preselects the
 * first of two connector entries, and OK closes the window with a true result only once a name is
 * given.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace DatabaseNoteTaker.Dialogs
{
	/// <summary>
	/// Interaction logic for NewProjectDialog.xaml
	/// </summary>
	public partial class NewProjectDialog : Window
	{
		public NewProjectDialog()
		{
			InitializeComponent();
			connectorType.Items.Add("Microsoft SQL Server");
			connectorType.Items.Add("MySql (via ODBC)");
			connectorType.SelectedIndex = 0;
		}

		private void okButton_Click(object sender, RoutedEventArgs e)
		{
			// A name made only of whitespace counts as empty, so the dialog stays open with focus
			// back on the name box.
			if (modelName.Text.Trim().Length == 0)
			{
				MessageBox.Show("A model name is required", "Problem", MessageBoxButton.OK, MessageBoxImage.Hand);
				modelName.Focus();
				return;
			}

			this.DialogResult = true;
		}

		private void Window_Loaded(object sender, RoutedEventArgs e)
		{
			modelName.Focus();
		}
	}
}

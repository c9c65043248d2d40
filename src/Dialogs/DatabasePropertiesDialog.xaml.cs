using System;
using System.Windows;
using System.Windows.Input;
using DatabaseNoteTaker.Connect;

namespace DatabaseNoteTaker.Dialogs
{
	/// <summary>
	/// Interaction logic for DatabasePropertiesDialog.xaml
	/// </summary>
	public partial class DatabasePropertiesDialog : Window
	{
		private string connectorTypeName;
		private DatabasePropertiesEditor editor;

		/// <summary>
		/// Tab 0 holds the project settings, tab 1 the connection with the editor's own panel, tab
		/// 2 the filters. The caller fills the fields and reads them back on OK.
		/// </summary>
		public DatabasePropertiesDialog(string connectorTypeName, DatabasePropertiesEditor editor)
		{
			InitializeComponent();
			this.connectorTypeName = connectorTypeName;
			this.editor = editor;
			connectorType.Content = connectorTypeName;
			editorHost.Content = editor.GetControl();
		}

		private void okButton_Click(object sender, RoutedEventArgs e)
		{
			this.DialogResult = true;
		}

		/// <summary>
		/// Tests the settings as typed, with a connector of its own, so the project's connector is
		/// left as it was.
		/// </summary>
		private void testConnectionButton_Click(object sender, RoutedEventArgs e)
		{
			Cursor = Cursors.Wait;
			try
			{
				DatabaseConnector connector = ConnectorUtils.NewConnectorFromType(connectorTypeName);
				connector.SetProperties(editor.GetProperties());
				connector.TestConnection();
				MessageBox.Show("Connection succeeded", "Test connection", MessageBoxButton.OK, MessageBoxImage.Information);
			}
			catch (Exception ex)
			{
				MessageBox.Show("Connection failed\n\n" + ex.Message, "Test connection", MessageBoxButton.OK, MessageBoxImage.Error);
			}
			finally
			{
				Cursor = Cursors.Arrow;
			}
		}
	}
}
